/*
 * Stores and loads Country objects as Country-type nodes under the pool top node, passing every
 * database step to a StructureRepository resolved from Locator on each call. A country's ID is its
 * node ID: Insert creates the node and takes the new ID, Update rewrites the node's information
 * and language-dependent entries, and Upsert picks between them by the ID. Each operation has one
 * overload that takes the transaction flag and one that falls back to DefaultUseTransaction.
 */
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
    internal class CountryRepository : DataRepository
    {
        /// <summary>
        /// Transaction flag used by the overloads without a bool argument; true unless the second
        /// constructor sets it, and subclasses can change it.
        /// </summary>
        protected bool DefaultUseTransaction = true;

        public CountryRepository(DBI.DBI dbi) : base(dbi)
        {
        }

        public CountryRepository(DBI.DBI dbi, bool useTransaction)
            : base(dbi)
        {
            this.DefaultUseTransaction = useTransaction;
        }


        public int Insert(Country country)
        {
            return  Insert(country, this.DefaultUseTransaction);
        }

        public int Insert(Country country, bool useTransaction)
        {

            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // The new node ID is written to the country first, because both lists below are saved
            // against country.ID.
            country.ID = structureRepository.CreateNewNode((int)NodeTypes.Country, (int)NodeSubTypes.NoSubType, string.Empty, useTransaction);
            structureRepository.SaveInformationList(country, useTransaction);

            // Every language-dependent entry is flagged before SaveLangDepInfoList runs, so the
            // flag holds for the whole list.
            foreach (LanguageDependentInformation langDepInfo in country.LangDepInfos)
            {
                langDepInfo.SaveTranslations = true;
            }

            structureRepository.SaveLangDepInfoList(country, useTransaction);
            // Attaches the node to the pool top node, which is where GetAll looks for Country
            // nodes; without this link the country would not be listed.
            structureRepository.CreateLinkIfNotExists(TopNode.Pool, TableNames.Node, country.ID, TableNames.Node, 0, useTransaction);

            return country.ID;
        }

        public void Update(Country country)
        {
            this.Update(country, this.DefaultUseTransaction);
        }

        public void Update(Country country, bool useTransaction)
        {

            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // Existing links are dropped first and then rebuilt from the object's lists, so the
            // stored entries follow the current lists rather than adding to the old ones.
            structureRepository.DeleteAllInfoLinks(country.ID, useTransaction);
            structureRepository.DeleteAllLangDepInfoLinks(country.ID, useTransaction);


            foreach (LanguageDependentInformation langDepInfo in country.LangDepInfos)
            {
                langDepInfo.SaveTranslations = true;
            }

            structureRepository.SaveInformationList(country, useTransaction);
            structureRepository.SaveLangDepInfoList(country, useTransaction);

            structureRepository.CreateLinkIfNotExists(TopNode.Pool, TableNames.Node, country.ID, TableNames.Node, 0, useTransaction);
            structureRepository.CleanUpDatabase(useTransaction);
        }


        public int Upsert(Country country)
        {
            return this.Upsert(country, this.DefaultUseTransaction);
        }

        public int Upsert(Country country, bool useTransaction)
        {
            // An ID of -1 marks a country not yet stored: such a country goes through Insert and
            // gets the new node ID back, while a country with ID 57 is updated and 57 is returned.
            if (country.ID == -1)
            {
                return Insert(country, useTransaction);
            }
            else
            {
                Update(country, useTransaction);
            }

            return country.ID;
        }


        public void Delete(Country country)
        {
            this.Delete(country, this.DefaultUseTransaction);
        }

        public void Delete(Country country, bool useTransaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            structureRepository.DeleteNodeLinks(country.ID, useTransaction);
            structureRepository.CleanUpDatabase(useTransaction);
        }


        public IEnumerable<Country> GetAll()
        {
            return this.GetAll(this.DefaultUseTransaction);
        }

        public IEnumerable<Country> GetAll(bool useTransaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();


            // Select is deferred: GetById runs for each node only when the result is enumerated,
            // and each new enumeration reads the lists again.
            List<Node> nodes = structureRepository.GetSubNodes(TopNode.Pool, (int)NodeTypes.Country, useTransaction);
            IEnumerable<Country> countries = nodes.Select(node => GetById(node.Id, useTransaction));

            return countries;
        }



        public Country GetById(int nodeId)
        {
            return this.GetById(nodeId, this.DefaultUseTransaction);
        }


        public Country GetById(int nodeId, bool useTransaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // The country is built from the node ID alone, without checking the node's type;
            // language-dependent entries are read with NoSubType.
            var country = new Country 
            { 
                ID = nodeId, 
                Infos = structureRepository.GetInformationList(nodeId, useTransaction), 
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeId, (int)NodeSubTypes.NoSubType, useTransaction)
            };

            return country;
        }
        
    }
}
