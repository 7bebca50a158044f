/*
 * Keeps at most one database label, stored as a node of the DatabaseLabel type and subtype under
 * the pool top node, with its information and language-dependent entries saved through a
 * StructureRepository resolved from Locator. Insert and Update both check the stored label through
 * GetAll before writing, so the single-label rule holds for writes made through this class. Upsert
 * chooses between them by whether any label exists, and Delete removes whichever label is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dial.Data.OleDatabases;
using Dial.Graphics;
using Dial.Photometry;
using System.Collections;
using Structure.Mapper;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using StructureEnums;
using UnifiedLuminaireDataStructure;
using Dial;
using Dial.Dialux;
using Dial.Dialux.LuminaireData.Repositories;
using Dial.IO;
using Dial.Security.Cryptography;
using ToolBox;


namespace Structure.Repositories
{
    internal class DatabaseLabelRepository : DataRepository
    {
        public DatabaseLabelRepository(DBI.DBI dbi) : base(dbi)
        {
            
        }

        public int Insert(DatabaseLabel databaseLabel,bool transaction)
        {
            // Any() enumerates the deferred GetAll only until the first label is built; a second
            // Insert after one label exists throws InvalidOperationException and writes nothing.
            if ( this.GetAll(transaction).Any())
            {
                throw new InvalidOperationException("Database contains already a label");
            }

            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            databaseLabel.ID = structureRepository.CreateNewNode((int)NodeTypes.DatabaseLabel, (int)NodeSubTypes.DatabaseLabel, string.Empty, transaction);
            
            foreach (LanguageDependentInformation langDepInfo in databaseLabel.LangDepInfos)
            {
                langDepInfo.SaveTranslations = true;
            }

            structureRepository.SaveInformationList(databaseLabel, transaction);
            structureRepository.SaveLangDepInfoList(databaseLabel, transaction);
            
            structureRepository.CreateLinkIfNotExists(TopNode.Pool, TableNames.Node, databaseLabel.ID, TableNames.Node, 0, transaction);

            return databaseLabel.ID;
        }

        public void Update(DatabaseLabel databaseLabel,bool transaction)
        {
            DatabaseLabel dbLabel = this.GetAll(transaction).FirstOrDefault();
            if (dbLabel == null)
            {
                throw new InvalidOperationException("Database contains no label to update ");
            }

            // The argument must describe the stored label: with ID 12 stored and an argument with
            // ID 15, ArgumentException is raised before any link is deleted.
            if (dbLabel.ID != databaseLabel.ID)
            {
                throw new ArgumentException("Label in the database has different ID as the argument");
            }

            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // Old info and language-dependent links are dropped and rebuilt from the argument's
            // lists; unlike the Country update, CleanUpDatabase is not called afterwards.
            structureRepository.DeleteAllInfoLinks(databaseLabel.ID, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(databaseLabel.ID, transaction);


            foreach (LanguageDependentInformation langDepInfo in databaseLabel.LangDepInfos)
            {
                langDepInfo.SaveTranslations = true;
            }

            structureRepository.SaveInformationList(databaseLabel, transaction);
            structureRepository.SaveLangDepInfoList(databaseLabel, transaction);
           
            structureRepository.CreateLinkIfNotExists(TopNode.Pool, TableNames.Node, databaseLabel.ID, TableNames.Node, 0, transaction);
        }

        public int Upsert(DatabaseLabel databaseLabel, bool transaction)
        {
            // When any label exists, Update runs even if the argument's ID differs, and then
            // throws ArgumentException rather than inserting; only an empty database leads to
            // Insert.
            if(this.GetAll(transaction).Any())
            {
                Update(databaseLabel, transaction);
                return databaseLabel.ID;
            }
            
            return Insert(databaseLabel, transaction);
        }

        /// <summary>
        /// Takes no label object and deletes the one stored label by its own ID; throws
        /// InvalidOperationException when none exists.
        /// </summary>
        public void Delete(bool useTransaction)
        {
            DatabaseLabel dbLabel = this.GetAll(useTransaction).FirstOrDefault();
            if (dbLabel == null)
            {
                throw new InvalidOperationException("Database contains no label to update ");
            }

            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            structureRepository.DeleteNodeLinks(dbLabel.ID, useTransaction);
            structureRepository.CleanUpDatabase(useTransaction);
        }

        public IEnumerable<DatabaseLabel> GetAll(bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();


            // Filters by both type and subtype, so DatabaseLabel nodes with another subtype are
            // not returned; the Select is deferred, so each GetById runs during enumeration.
            List<Node> nodes = structureRepository.GetSubNodes(TopNode.Pool, (int)NodeTypes.DatabaseLabel, (int)NodeSubTypes.DatabaseLabel, transaction);
            IEnumerable<DatabaseLabel> labels = nodes.Select(node => this.GetById(node.Id, transaction));

            return labels;
        }

        public DatabaseLabel GetById(int nodeId, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            int id = nodeId;
            List<Information> infos = structureRepository.GetInformationList(nodeId, transaction);
            // Language-dependent entries are read with NoSubType, although the node is created
            // with the DatabaseLabel subtype.
            List<LanguageDependentInformation> langInfos = structureRepository.GetLanguageDependentInformationList(nodeId, (int)NodeSubTypes.NoSubType, transaction);
            DatabaseLabel databaseLabel = new DatabaseLabel(){ ID = id, Infos = infos,  LangDepInfos = langInfos};

            return databaseLabel;
        }
        
    }
}
