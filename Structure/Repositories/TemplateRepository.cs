/*
 * Saves, loads, deletes and lists templates stored as nodes of type 21, resolving a
 * StructureRepository from Locator on each call for the node, info and link work. Saving a new
 * template creates its node, writes its info lists, links its subnodes and links it under node 3.
 * Saving an existing one deletes all its info, language-dependent and node links, then writes them
 * again. Listing queries node ids by type and subtype, then loads each id through GetTemplate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.Repositories
{
    internal class TemplateRepository :
        DataRepository
    {
        public TemplateRepository(DBI.DBI dbi) : base(dbi) {}

        public int SaveTemplate(Template template, bool transaction)
        {
            var structureRepository = Locator.Resolve<StructureRepository>();

            // An ID of -1 marks a template that has no node yet.
            if (template.ID == -1)
            {
                // if it's a new template, create a new node id with the given type, subtype and transaction
                if (template.NodeSubType == 0)
                    template.NodeSubType = 27;
                // The new id is assigned to template before the info lists are saved, since those
                // calls receive the template.
                template.ID = structureRepository.CreateNewNode((int)StructureEnums.NodeTypes.Template, template.NodeSubType, String.Empty, transaction);
                // process infos, langdepinfos and subnodes
                structureRepository.SaveInformationList(template, transaction);
                structureRepository.SaveLangDepInfoList(template, transaction);
                foreach (Node node in template.SubNodes)
                {
                    structureRepository.CreateLinkIfNotExists(template.ID,
                                                              StructureEnums.TableNames.Node,
                                                              node.Id,
                                                              StructureEnums.TableNames.Node);
                }
                // save the id in 3:template
                structureRepository.CreateLinkIfNotExists(3,
                                                          StructureEnums.TableNames.Node,
                                                          template.ID,
                                                          StructureEnums.TableNames.Node);
            }
            else
            {
                // save yourself | sub-template | sub-node
                // first delete everything
                structureRepository.DeleteAllInfoLinks(template.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(template.ID, transaction);
                structureRepository.DeleteAllNodeLinks(template.ID, transaction);
                // then insert what's needed
                structureRepository.SaveInformationList(template, transaction);
                structureRepository.SaveLangDepInfoList(template, transaction);
                foreach (Node node in template.SubNodes)
                {
                    structureRepository.CreateLinkIfNotExists(template.ID,
                                                              StructureEnums.TableNames.Node,
                                                              node.Id,
                                                              StructureEnums.TableNames.Node);
                }
            }
            return template.ID;
        }

        public void DeleteTemplate(int nodeID, bool transaction)
        {
            var structureRepository = Locator.Resolve<StructureRepository>();

            // Links are removed before DeleteNode, so the node goes last.
            structureRepository.DeleteAllInfoLinks(nodeID, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(nodeID, transaction);
            structureRepository.DeleteAllNodeLinks(nodeID, transaction);
            structureRepository.DeleteNodeLinks(nodeID, transaction);
            structureRepository.DeleteNode(nodeID, transaction);
        }

        public Template GetTemplate(int nodeID, bool transaction)
        {
            var structureRepository = Locator.Resolve<StructureRepository>();

            var template = new Template();
            // A node that is not of type 21 yields an empty Template with its default ID.
            if (structureRepository.GetNodeTypeId(nodeID, transaction) == 21)
            {
                template.ID = nodeID;
                template.NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction);
                template.Infos = structureRepository.GetInformationList(nodeID, transaction);
                template.LangDepInfos =
                    structureRepository.GetLanguageDependentInformationList(nodeID, 0, transaction);
                template.SubNodes = structureRepository.GetSubNodes(nodeID, transaction);
            }
            return template;
        }

        public List<Template> GetTemplateList(int nodeSubType, bool transaction)
        {
            var retList = new List<Template>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            var param1 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 21);
            var param2 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, nodeSubType);

            parameters.Add(param1);
            parameters.Add(param2);

            // Each returned ID triggers a full GetTemplate load with several further queries; no
            // rows give an empty list.
            DataTable data = ExecuteDBQuery("SELECT Node.ID FROM Node\r\n            WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]", parameters, transaction);

            foreach (DataRow row in data.Rows)
            {
                int templateID = Convert.ToInt32(row["ID"]);
                retList.Add(GetTemplate(templateID, transaction));
            }
            return retList;
        }
    }
}
