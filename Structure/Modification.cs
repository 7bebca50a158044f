/*
 * A Modification carries a reference node id and its own files, infos and language-dependent
 * infos. Applied to an article or lamp, it overwrites the matching entries either of the root
 * node, when its id matches, or of the first matching subnode found depth-first. ModificationCombi
 * applies a list of such modifications to one article, in list order. Both classes clone by a
 * binary serialization round trip, so the whole serializable object graph is copied. The flag
 * properties are stored as dial-defined info values of 1 or 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Structure.NetObjDataChanges;

namespace Structure
{
    [Serializable]
    public class Modification : BasicFilesObject, ICloneable
    {
        /// <summary>
        /// Lamp data may be set only when NodeSubType is 2; a null value can be read for any
        /// subtype.
        /// </summary>
        private LampDataObj _lampData;

        public Modification()
        {
            NodeType = 30;
            NodeSubType = 0;
        }

        public int ReferenceNodeId
        {
            // Returns -1 when no RefID info is stored.
            get { return (int)GetDialDefinedInfoValue(StructureEnums.InfoTypes.RefID, -1); }
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.RefID, value); }
        }


        public bool PhotometryIncomplete
        {
            get { return ((int)GetDialDefinedInfoValue(StructureEnums.InfoTypes.PhotometryIncomplete, 0) != 0); }
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.PhotometryIncomplete, (value ? 1 : 0)); }
        }

        public bool ApplyFilterSpectrum
        {
            get { return ((int)GetDialDefinedInfoValue(StructureEnums.InfoTypes.ApplyFilterSpectrum, 0) != 0); }
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.ApplyFilterSpectrum, (value ? 1 : 0)); }
        }

        public LampDataObj LampData
        {
            get
            {
                if ((_lampData != null) && (NodeSubType != 2))
                    throw new InvalidOperationException("Modification needs to be a lamp modification");
                return _lampData;
            }
            set
            {
                if (NodeSubType != 2)
                    throw new InvalidOperationException("Modification needs to be a lamp modification");
                _lampData = value;
            }
        }

        /// <summary>
        /// Declared with new, so a call through a BasicFilesObject reference reaches the base Clone
        /// instead; every object reachable from this one must be serializable.
        /// </summary>
        public new object Clone()
        {
            object retObject;
            using (var memoryStream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, this);

                memoryStream.Position = 0;
                retObject = formatter.Deserialize(memoryStream);
                memoryStream.Close();
            }
            return retObject;
        }

        /// <summary>
        /// Replaces each file of obj that matches one of this object's files on language, category,
        /// subtype and internal name; a file with no match is appended, so unlike infos, files can
        /// be added.
        /// </summary>
        private void ModifyFilesObject(BasicFilesObject obj)
        {
            for (int i = 0; i < m_Files.Count; ++i)
            {
                bool added = false;
                for (int j = 0; j < obj.Files.Count; ++j)
                {
                    if (m_Files[i].LanguageID == obj.Files[j].LanguageID && m_Files[i].FileCategory == obj.Files[j].FileCategory && m_Files[i].NodeSubType == obj.Files[j].NodeSubType && m_Files[i].InternalName == obj.Files[j].InternalName)
                    {
                        obj.Files[j] = m_Files[i];
                        added = true;
                    }
                }
                if (!added)
                {
                    obj.Files.Add(m_Files[i]);
                }
            }
        }

        /// <summary>
        /// Internal, so ModificationCombi can apply its members; infos and language-dependent infos
        /// match on DialDefined plus InformationTypeID, and an info with no match in obj is dropped
        /// rather than added.
        /// </summary>
        internal void ModifyObject(BasicObject obj)
        {
            if ((obj) is BasicFilesObject)
            {
                ModifyFilesObject((BasicFilesObject)obj);
            }

            for (int i = 0; i < m_Infos.Count; ++i)
            {
                for (int j = 0; j < obj.Infos.Count; ++j)
                {
                    if (m_Infos[i].DialDefined == obj.Infos[j].DialDefined && m_Infos[i].InformationTypeID == obj.Infos[j].InformationTypeID)
                    {
                        obj.Infos[j] = m_Infos[i];
                    }
                }
            }
            for (int i = 0; i < m_LangDepInfos.Count; ++i)
            {
                for (int j = 0; j < obj.LangDepInfos.Count; ++j)
                {
                    if (m_LangDepInfos[i].DialDefined == obj.LangDepInfos[j].DialDefined && m_LangDepInfos[i].InformationTypeID == obj.LangDepInfos[j].InformationTypeID)
                    {
                        obj.LangDepInfos[j] = m_LangDepInfos[i];
                    }
                }
            }
        }

        /// <summary>
        /// Searches depth-first and stops at the first subnode whose ID equals ReferenceNodeId, so
        /// only one node is ever changed.
        /// </summary>
        private bool ModifySubNodes(BasicObject node)
        {
            ArrayList nodes = node.GetSubNodes();
            foreach (BasicObject subNode in nodes)
            {
                if (ReferenceNodeId == subNode.ID)
                {
                    ModifyObject(subNode);
                    return true;
                }
                if (ModifySubNodes(subNode))
                {
                    return true;
                }
            }
            return false;
        }

        public void ModifyArticle(Article article)
        {
            // When the root matches, its subnodes are not searched.
            if (ReferenceNodeId == article.ID)
            {
                ModifyObject(article);
            }
            else
            {
                ModifySubNodes(article);
            }
        }

        public void ModifyLamp(LampGeometry lamp)
        {
            if (ReferenceNodeId == lamp.ID)
            {
                ModifyObject(lamp);
            }
            else
            {
                ModifySubNodes(lamp);
            }
        }
    }

    [Serializable]
    public class ModificationCombi : BasicFilesObject, ICloneable
    {
        /// <summary>
        /// Applied in list order, so when two modifications hit the same node and key, the later
        /// one wins.
        /// </summary>
        private List<Modification> _modifications = new List<Modification>();

        public ModificationCombi()
        {
            NodeType = 29;
            NodeSubType = 0;
        }

        public List<Modification> Modifications
        {
            get { return _modifications; }
            set { _modifications = value; }
        }

        public new object Clone()
        {
            object retObject;
            using (var memoryStream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, this);

                memoryStream.Position = 0;
                retObject = formatter.Deserialize(memoryStream);
                memoryStream.Close();
            }
            return retObject;
        }

        private bool ModifySubNodes(BasicObject node, Modification mod)
        {
            ArrayList nodes = node.GetSubNodes();
            foreach (BasicObject subNode in nodes)
            {
                if (mod.ReferenceNodeId == subNode.ID)
                {
                    mod.ModifyObject(subNode);
                    return true;
                }
                if (ModifySubNodes(subNode, mod))
                {
                    return true;
                }
            }
            return false;
        }

        public void ModifyArticle(Article article)
        {
            foreach (Modification mod in _modifications)
            {
                if (mod.ReferenceNodeId == article.ID)
                {
                    mod.ModifyObject(article);
                }
                else
                {
                    // Each modification searches the tree on its own, and a search that finds no
                    // match changes nothing.
                    ModifySubNodes(article, mod);
                }
            }
        }
    }
}
