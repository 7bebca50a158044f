#region Using Directives

using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using Structure.LUMsearchManufFeatures.Container;
using StructureEnums;
using System;
using System.Linq;
using Dialux.Data;
using Structure.Properties;

#endregion

namespace Structure.Repositories
{
  /// <summary>
  ///   Stellt Zugriffsmethoden auf die Datenbankdateien bereit
  ///   fuer Objekte des Typs LUMsearchApplications
  /// </summary>
  internal class LumSearchRepository : DataRepository
  {
    #region Constructors

    /// <summary>
    /// </summary>
    /// <param name="dbi"> </param>
    public LumSearchRepository(DBI.DBI dbi)
      : base(dbi)
    {
    }

    #endregion

    #region Public Methods

    /// <summary>
    ///   Speichert eine LUMsearchApplication
    /// </summary>
    /// <param name="lumsearchApplication"> </param>
    /// <param name="newApplication"> </param>
    /// <param name="transaction"> </param>
    /// <returns> </returns>
    public int SaveLUMsearchApplication(LUMsearchApplication lumsearchApplication,
      bool newApplication,
      bool transaction)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      var fileRepository = Locator.Resolve<FileRepository>();
      //GUID anlegen, falls noch nicht vorhanden
      if (lumsearchApplication.UpdateGUID == string.Empty)
      {
        // Only an exactly empty UpdateGUID is replaced. A null value is left unchanged.
        lumsearchApplication.UpdateGUID = Guid.NewGuid().ToString();
      }

      if (newApplication)
      {
        if (transaction)
        {
          BeginTransaction();
        }

        try
        {
          //GUID des hinterlegten Logos bekommt eine neue GUID

          #region GUIDs aktualisieren

          foreach (var no in lumsearchApplication.ContentList)
          {
            // Only the first Information with DialDefined 1 and type 25 is handled, because the
            // loop breaks after it whether or not its Content was replaced. If that entry already
            // exists in the DB, it gets a fresh GUID as Content.
            if (no.Content is Information)
            {
              var info = (Information) no.Content;
              if (info.DialDefined == 1 && info.InformationTypeID == 25)
              {
                if (structureRepository.CheckInformationInDB(info, true) != -1)
                {
                  info.Content = Guid.NewGuid().ToString();
                }
                break;
              }
            }
          }

          #endregion

          // A result of -1 is turned into an exception, so the catch below rolls back and returns
          // -1.
          var applicationNodeID = structureRepository.CreateNewNode((int) NodeTypes.LUMsearchApplication,
            (int) NodeSubTypes.LUMsearchApplication,
            string.Empty,
            true);

          if (applicationNodeID == -1)
          {
            throw new Exception();
          }

          Locator.Resolve<StructureRepository>().CreateLink((int) RootNodes.LUMsearchApplications,
            TableNames.Node,
            applicationNodeID,
            TableNames.Node);
          foreach (var content in lumsearchApplication.ContentList)
          {
            var sortNo = content.SortNo;
            // The second test keeps LanguageDependentInformation out of this branch, so it is
            // stored in its own table further down.
            if (content.Content is Information
              && !(content.Content is LanguageDependentInformation))
            {
              var information = (Information) content.Content;
              // An information already found in the DB is linked by its existing ID. Only unknown
              // ones get a new ID and a saved row before the link is made.
              var id = structureRepository.CheckInformationInDB(information, true);
              if (id == -1)
              {
                var freeId = Locator.Resolve<StructureRepository>().GetNextFreeId("Information", true);
                information.ID = freeId;
                structureRepository.SaveInformation(information);

                structureRepository.CreateLinkIfNotExists(applicationNodeID,
                  TableNames.Node,
                  information.ID,
                  TableNames.Information,                  
                  sortNo);
              }
              else
              {
                structureRepository.CreateLinkIfNotExists(applicationNodeID,
                  TableNames.Node,
                  id,
                  TableNames.Information,                 
                  sortNo);
              }
            }
            else if (content.Content is LanguageDependentInformation)
            {
              var langDepInfo = (LanguageDependentInformation) content.Content;
              if (string.IsNullOrWhiteSpace(langDepInfo.TypeName))
              {
                // The default is set before the lookup, so the lookup and the link use the same
                // type name.
                langDepInfo.TypeName = "0"; //Standardwert
              }

              var id = structureRepository.CheckLanguageDependentInformationInDB(langDepInfo, true);
              if (id == -1)
              {
                var freeId = Locator.Resolve<StructureRepository>().GetNextFreeId("LanguageDependentInfo", true);
                langDepInfo.ID = freeId;
                structureRepository.SaveLanguageDependentInformation(langDepInfo);

                structureRepository.CreateLinkIfNotExists(applicationNodeID,
                  TableNames.Node,
                  langDepInfo.ID,
                  TableNames.LanguageDependentInfo,                  
                  sortNo,
                  langDepInfo.TypeName);
              }
              else
              {
                structureRepository.CreateLinkIfNotExists(applicationNodeID,
                  TableNames.Node,
                  id,
                  TableNames.LanguageDependentInfo,                 
                  sortNo,
                  langDepInfo.TypeName);
              }
            } //Besonderheit Files
            else if (content.Content is File)
            {
              var file = (File) content.Content;
              // Files use CreateLink rather than CreateLinkIfNotExists. A file listed twice
              // therefore gets two links. A result of -1 aborts the whole save.
              var fileNodeID = fileRepository.SaveFile(file, true);
              if (fileNodeID == -1)
              {
                throw new Exception("File not saved");
              }
              structureRepository.CreateLink(applicationNodeID,
                TableNames.Node,
                fileNodeID,
                TableNames.Node,
                sortNo);
            }
            else
            {
              // Any other content type aborts the save. When transaction is true, everything
              // written so far is rolled back.
              throw new Exception("Type unknown");
            }
          }

          //Transaktion schliessen
          if (transaction)
          {
            EndTransaction();
          }
          return applicationNodeID;
        }
        catch
        {
          if (transaction)
          {
            RollBackTransaction();
          }
          // Every exception ends here, and -1 is the only failure signal. When transaction is
          // false nothing is rolled back, and rows written before the failure stay in place.
          return -1;
        }
      }
        //nicht new=>update
      if (transaction)
      {
        // Update path. The application node keeps its ID, but all its file nodes are deleted and
        // every link is rebuilt from ContentList. Both paths return the node ID, or -1 after any
        // exception.
        BeginTransaction();
      }
      try
      {
        //Alle alten Files
        var fileNodeIDs = fileRepository.GetFileNodeIDList(lumsearchApplication.ID, true);
        foreach (var fileID in fileNodeIDs)
        {
          // Links of the file node are removed before the node itself, so that no link rows keep
          // pointing at a deleted node.
          structureRepository.DeleteLinks(fileID, true);
          structureRepository.DeleteAllInfoLinks(fileID, true);
          structureRepository.DeleteAllLangDepInfoLinks(fileID, true);

          //Falls ein File zweimal vorkommt, kann das File aus der
          //Fileliste = dem Fileknoten nicht einfach geloescht werden, da die
          //Anwendung dann nicht mehr geladen werden kann, da der
          //Fileknoten nicht gefunden wird
          structureRepository.DeleteAllNodeLinks(fileID, true);
          structureRepository.DeleteNode(fileID, true);
        }

        //Neue Links und LDIs loeschen, Anwendung als Neu aktualisieren
        structureRepository.DeleteAllInfoLinks(lumsearchApplication.ID, true);
        structureRepository.DeleteAllLangDepInfoLinks(lumsearchApplication.ID, true);
        structureRepository.DeleteAllNodeLinks(lumsearchApplication.ID, true);
        var applicationNodeID = lumsearchApplication.ID;

        foreach (var content in lumsearchApplication.ContentList)
        {
          var sortNo = content.SortNo;
          if (content.Content is Information
            && !(content.Content is LanguageDependentInformation))
          {
            var information = (Information) content.Content;
            var id = structureRepository.CheckInformationInDB(information, true);
            if (id == -1)
            {
              var freeId = Locator.Resolve<StructureRepository>().GetNextFreeId("Information", true);
              information.ID = freeId;
              structureRepository.SaveInformation(information);

              Locator.Resolve<StructureRepository>()
                .CreateLinkIfNotExists(applicationNodeID,
                  TableNames.Node,
                  information.ID,
                  TableNames.Information,                  
                  sortNo);
            }
            else
            {
              Locator.Resolve<StructureRepository>()
                .CreateLinkIfNotExists(applicationNodeID,
                  TableNames.Node,
                  id,
                  TableNames.Information,                 
                  sortNo);
            }
          }
          else if (content.Content is LanguageDependentInformation)
          {
            var langDepInfo = (LanguageDependentInformation) content.Content;
            if (string.IsNullOrWhiteSpace(langDepInfo.TypeName))
            {
              langDepInfo.TypeName = "0"; //Standardwert
            }

            var id = structureRepository.CheckLanguageDependentInformationInDB(langDepInfo, true);
            if (id == -1)
            {
              var freeId = Locator.Resolve<StructureRepository>().GetNextFreeId("LanguageDependentInfo", true);
              langDepInfo.ID = freeId;
              structureRepository.SaveLanguageDependentInformation(langDepInfo);

              structureRepository.CreateLinkIfNotExists(applicationNodeID,
                TableNames.Node,
                langDepInfo.ID,
                TableNames.LanguageDependentInfo,                
                sortNo,
                langDepInfo.TypeName);
            }
            else
            {
              structureRepository.CreateLinkIfNotExists(applicationNodeID,
                TableNames.Node,
                id,
                TableNames.LanguageDependentInfo,                
                sortNo,
                langDepInfo.TypeName);
            }
          } //Besonderheit Files
          else if (content.Content is File)
          {
            var file = (File) content.Content;
            // The node this file pointed to was deleted above, so the ID is reset and the file
            // gets the node ID that SaveFile returns.
            file.ID = -1;
            var fileNodeID = fileRepository.SaveFile(file, true);
            if (fileNodeID == -1)
            {
              throw new Exception("File not saved");
            }
            structureRepository.CreateLink(applicationNodeID,
              TableNames.Node,
              fileNodeID,
              TableNames.Node,
              sortNo);
          }
          else
          {
            throw new Exception("Type unknown");
          }
        }

        //Transaktion schliessen
        if (transaction)
        {
          EndTransaction();
        }
        return applicationNodeID;
      }
      catch
      {
        if (transaction)
        {
          RollBackTransaction();
        }
        return -1;
      }
    }

    /// <summary>
    ///   Loescht eine LUMsearchApplication
    /// </summary>
    /// <param name="nodeID"> NodeID der LUMsearchApplication </param>
    /// <param name="removeLinks"> links auf diesen knoten entfernen </param>
    /// <returns> Ergebnis, aber immer true falls Transaktion fehlerfrei </returns>
    public bool DeleteLUMsearchApplication(int nodeID,
      bool removeLinks)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      // This method always opens its own transaction, unlike the save method. It returns false
      // after a rollback on any exception.
      BeginTransaction();
      try
      {
        // The sub nodes are read before DeleteSubNodes runs, because the file nodes among them are
        // still needed at the end to remove their links.
        var subNodes = structureRepository.GetSubNodes(nodeID, true);
        structureRepository.DeleteSubNodes(nodeID, true);
        structureRepository.DeleteLinks(nodeID, true);
        structureRepository.DeleteAllNodeLinks(nodeID, true);
        structureRepository.DeleteAllLangDepInfoLinks(nodeID, true);

        //Knoten selbst loeschen!
        structureRepository.DeleteNode(nodeID, true);

        //Link vom Anwendungskatalog auf die Anwendung loeschen
        structureRepository.DeleteLink((int) RootNodes.LUMsearchApplications, nodeID, TableNames.Node, true);

        //Link zu jedem Fileknoten entfernen
        foreach (var fileNode in subNodes.Where(n => n.Type == NodeTypes.FileContent
          && n.SubType == NodeSubTypes.File))
        {
          structureRepository.DeleteLinks(fileNode.Id, true);
        }

        //Links auf diese Anwendung loeschen
        if (removeLinks)
        {
          // Only when removeLinks is true are links from other nodes pointing at this application
          // removed.
          structureRepository.DeleteNodeLinks(nodeID, true);
        }
        EndTransaction();
        return true;
      }
      catch (Exception)
      {
        RollBackTransaction();
        return false;
      }
    }

    /// <summary>
    ///   Speichert die LUMsearchApplications eines Artikels
    ///   Bemerkung:
    ///   in der Propertie "LUMSearchApplications" reicht Langdepinfo
    ///   im Falle neuer Anwendungen mit noch nicht zugewiesenem NodeID
    ///   wird die Anwendung am Artikel verlinkt
    ///   im Falle existierender Links muss die Anwendung nicht gelinkt werden sondern
    ///   der alte LDI-Link wird geloescht
    /// </summary>
    /// <param name="luminaire"> Artikel </param>
    public void SaveLUMsearchApplicationForArticle(Article luminaire, bool transaction)
    {
      {
        //Verarbeitung ganz normaler LanguageDependentInformation
        //Liste ist die Information aus der PropertyDB

        var structureRepository = Locator.Resolve<StructureRepository>();

        #region Suche und update von LDI_Link vom Artikelknoten auf Pool der Anwendung

        {
          //LDIs die noch in der Liste sind bekommen die Anwendungsknoten
          //einfach nur zugewiesen
          //jetzt nach Anwendungen gucken die nur einen Link auf den Poolknoten haben
          //und deshalb nicht erkannt wurden

          var foundLDIForLsApplication = new List<int>();
          //suche LDI_Link vom Artikelknoten auf Pool der Anwendung
          foreach (var ldi in luminaire.LangDepInfos)
          {
            if (ldi.InformationTypeID == (int) LangDepInfoTypes.LUMsearchApplicationID)
            {
              int[] ids;
              // The Tag is the int[] built by GetLUMseachApplicationsAsAssignmentList, and ids[0]
              // is the node ID of the application. LDIs without such a Tag are skipped.
              if ((ids = ldi.Tag as int[]) != null)
              {
                foundLDIForLsApplication.Add(ids[0]);
                //update LDI_Link vom Artikelknoten auf Pool der Anwendung
                structureRepository.CreateLinkIfNotExists(luminaire.ID,
                  TableNames.Node,
                  ids[0],
                  TableNames.Node);

                //Loeschen alt LDI_Link vom Artikelknoten auf Pool LUMsearch-Anwendung (evt. falsch bei LumRel > 4.1)
                structureRepository.DeleteLink(luminaire.ID,
                  TableNames.Node,
                  ldi.ID,
                  TableNames.LanguageDependentInfo,
                  transaction);
              }
            }
          }
          // Only applications without a node ID (-1) are handled here. They are matched by name
          // against DialDefined assignment entries in language 0, and the assignment list is
          // queried again for each application.
          foreach (
            var lsApplication in luminaire.LUMSearchApplications.Where(
              application => application.ID == -1 && !foundLDIForLsApplication.Contains(application.ID)))
          {
            //Anwendungen holen, da falsch verlinkt (beachte NodeLink alt Artikel->LUMsearchApp)
            List<LanguageDependentInformation> foundLdis = GetLUMseachApplicationsAsAssignmentList(0, transaction);

            var found = foundLdis.Where(ldi =>
              ldi.DialDefined == 1
                && ldi.InformationTypeID == (int) LangDepInfoTypes.LUMsearchApplicationID
                  && lsApplication.NameString == ldi.Content);

            //Falls die Anwendung anderweitig richtig verlinkt ist
            var ldis = found.ToList();
            // Every entry with a matching name is linked, so several application nodes with the
            // same name all become linked to the article.
            ldis.ForEach(ldi =>
            {
              int[] ids;
              if ((ids = ldi.Tag as int[]) != null)
              {
                structureRepository.CreateLinkIfNotExists(luminaire.ID,
                  TableNames.Node,
                  ids[0],
                  TableNames.Node);
              }
            });
          }
        }

        #endregion
      }
    }

    /// <summary>
    ///   Gibt das NodeResult der LUMsearchApplication zurueck,
    ///   dabei werden die Filenodes vorselektiert, da sie aus dem Cache kommen
    /// </summary>
    /// <param name="nodeID"> NodeID der LUMsearchApplication </param>
    /// <param name="langID"> gewuenschte Sprache falls Inhalte LDI </param>
    /// <param name="transaction"> </param>
    /// <returns> LUMsearchApplicationNode </returns>
    public List<LUMsearchApplication> GetNodeLUMsearchApplicationList(int nodeID,
      int langID,
      bool transaction)
    {
      // Returns the applications linked directly below nodeID as children whose node type is
      // LUMsearchApplication.
      var repositoryStorage = Locator.Resolve<RepositoryStorage>();

      //Rueckgabewert
      var applicationList = new List<LUMsearchApplication>();

      var oleParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

      var pNodeID = new OleDatabaseCommandParameter("NodeID",
        OleDbType.Integer,
        nodeID);
      var pAppNodeType = new OleDatabaseCommandParameter("NodeTypeLUMsearchApplication",
        OleDbType.Integer,
        (int) NodeTypes.LUMsearchApplication);
      oleParameters.Add(pNodeID);
      oleParameters.Add(pAppNodeType);
      var table = ExecuteDBQuery("SELECT LUMsearchApplicationNode.ID AS LUMsearchApplicationNodeID\r\n" +
        "            FROM (Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN Node AS LUMsearchApplicationNode ON NodeLink.ChildID = LUMsearchApplicationNode.ID\r\n" +
        "            WHERE Node.ID=[NodeID:] AND LUMsearchApplicationNode.NodeTypeID=[NodeTypeLUMsearchApplication:]",
        oleParameters,
        transaction);

      var rowCount = table.Rows.Count;
      for (var i = 0; i < rowCount; i++)
      {
        var applicationNodeID = Convert.ToInt32(table.Rows[i]["LUMsearchApplicationNodeID"]);
        LUMsearchApplication application;
        //Falls Cache benutzt wird
        //das eigentlich LUMsearchApplication-Objekt holen
        if (repositoryStorage.UseCatalogueCache)
        {
          //im Anwendungscache nachgucken
          if (repositoryStorage.ObjectCache.ContainsKey(applicationNodeID))
          {
            // ObjectCacheStats[0] counts cache hits and ObjectCacheStats[1] counts misses.
            repositoryStorage.ObjectCacheStats[0]++;
            application = (LUMsearchApplication) repositoryStorage.ObjectCache.GetItem(applicationNodeID);
          }
          else //falls in der Datenbank geholt werden muss
          {
            repositoryStorage.ObjectCacheStats[1]++;
            application = GetLUMseachApplication(applicationNodeID,
              langID,
              transaction);
            // The cache key is the node ID alone. langID only takes effect when the application is
            // loaded from the DB, and a cached object is returned for any langID.
            repositoryStorage.ObjectCache.Add(applicationNodeID,
              application);
          }
        }
        else
        {
          application = GetLUMseachApplication(
            applicationNodeID,
            langID,
            transaction);
        }
        applicationList.Add(application);
      }
      return applicationList;
    }

    /// <summary>
    ///   Liefert die im Katalog verwendeten LUMsearchApplications als Einträge für die Listbox für Anwendungen
    ///   auf Artikelkatalogebene. Über den Tag können die Knotennummern für
    ///   Erweiterung von NodeLinks entnommen werden
    /// </summary>
    /// <param name="langID"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    public List<LanguageDependentInformation> GetLUMseachApplicationsAsAssignmentList(int langID, bool transaction)
    {
      var applicationList = new List<LanguageDependentInformation>();

      // Nodedetails bei Verlinkung
      var oleParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

      var pNodeTypeID = new OleDatabaseCommandParameter("NodeTypeID",
        OleDbType.Integer,
        (int) NodeTypes.LUMsearchApplication);

      var pNodeSubTypeID = new OleDatabaseCommandParameter("NodeSubTypeID",
        OleDbType.Integer,
        NodeSubTypes.LUMsearchApplication);

      var pLangID = new OleDatabaseCommandParameter("LangID",
        OleDbType.Integer,
        langID);
      var pInfoTypeName = new OleDatabaseCommandParameter("LDIType",
        OleDbType.Integer,
        (int) LangDepInfoTypes.LUMsearchApplicationID); // InfoId für Name Anwendung

      oleParameters.Add(pNodeTypeID);
      oleParameters.Add(pNodeSubTypeID);
      oleParameters.Add(pLangID);
      oleParameters.Add(pInfoTypeName);

      // Inner joins are used, so only application nodes that have at least one parent NodeLink and
      // an LDI in langID are returned. Used is the parent link count minus one, for example 3
      // parent links give Used 2. Content is cut after 65000 characters.
      var table = ExecuteDBQuery("SELECT Node.ID AS NodeID, LanguageDependentInfo.ID AS LangDepInfoID, Left(LanguageDependentInfo.Content,65000) AS Content, Count(NodeLink.ParentID)-1 AS Used\r\n" +
        "            FROM ((LanguageDependentInfoLink INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID\r\n" +
        "            GROUP BY Node.ID, LanguageDependentInfo.ID, Left(LanguageDependentInfo.Content,65000), Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageID, LanguageDependentInfo.LanguageDependentInfoTypeID\r\n" +
        "            HAVING ((Node.NodeTypeID=[NodeTypeID:]) AND (Node.NodeSubTypeID=[NodeSubTypeID:]) AND (LanguageDependentInfo.DialDefined=1) AND (LanguageDependentInfo.LanguageID=[LangID:]) AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDIType:])",
        oleParameters,
        transaction);

      var rowCount = table.Rows.Count;
      for (var i = 0; i < rowCount; i++)
      {
        var langDepInfoID = Convert.ToInt32(table.Rows[i]["LangDepInfoID"]);
        var content = (string) table.Rows[i]["Content"];
        // The Tag is {node ID, subtype}. SaveLUMsearchApplicationForArticle reads index 0 as the
        // application node ID.
        var subNodeID = Convert.ToInt32(table.Rows[i]["NodeID"]);
        //Tag=NodeID
        var subNodeSubType = (int) NodeSubTypes.LUMsearchApplication;
        //Tag=SubType
        var data = new[]
        {
          subNodeID,
          subNodeSubType
        }; ;
        //Tag=NodeID/SubNodeSubType

        var langDepInfo = new LanguageDependentInformation
        {
          ID = langDepInfoID,
          Content = content,
          LangID = langID,
          InformationTypeID = (int) LangDepInfoTypes.LUMsearchApplicationID,
          DialDefined = 1,
          Tag = data
        };
        applicationList.Add(langDepInfo);
      }

      return applicationList;
    }

    /// <summary>
    ///   Gibt den Inhalt der LUMsearchApplication zurueck 
    ///   dabei werden die Filenodes vorselektiert,  
    /// </summary>
    /// <param name="applicationNodeID"> NodeID der LUMsearchApplication </param>
    /// <param name="langID"> gewuenschte Sprache falls Inhalte LDI </param>
    /// <param name="transaction"> </param>
    /// <returns> LUMsearchApplicationNode </returns>
    /// <remarks>
    /// Die LUMsearchApplication wird nach der Sortnummer sortiert und auch die einzelnen Type im Inhalt können verschieden 
    /// sein sowie ebenso die Sprachen der LDIs
    /// </remarks>
    public LUMsearchApplication GetLUMseachApplication(int applicationNodeID,
      int langID,
      bool transaction)
    {
      // Returns null when no Node row has this ID. The stored node type is not read, so NodeType
      // is always set to LUMsearchApplication.
      var lumsearchApplication = new LUMsearchApplication();
      
      var structureRepository = Locator.Resolve<StructureRepository>();
      var fileRepository = Locator.Resolve<FileRepository>();
      var repositoryStorage = Locator.Resolve<RepositoryStorage>();

      //zuerst den Typ der Application herausfinden
      var oleParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

      var pID = new OleDatabaseCommandParameter("NodeID",
        OleDbType.Integer,
        applicationNodeID);
      oleParameters.Add(pID);

      var table = ExecuteDBQuery("SELECT Node.NodeSubTypeID\r\n" +
        "            FROM Node\r\n" +
        "            WHERE Node.ID=[NodeID:]",
        oleParameters,
        transaction);

      int nodeSubTypeId;
      //weiteres Handling
      var rowCount = table.Rows.Count;
      if (rowCount > 0)
      {
        // The cast needs NodeSubTypeID to be a non-null 32-bit integer.
        nodeSubTypeId = (int) table.Rows[0]["NodeSubTypeID"];
      }
      else
      {
        return null;
      }

      lumsearchApplication.NodeType = (int) NodeTypes.LUMsearchApplication;
      lumsearchApplication.ID = applicationNodeID;
      lumsearchApplication.NodeSubType = nodeSubTypeId;


      var langDepContent = structureRepository.GetLanguageDependentInformationListWithSortNo(applicationNodeID,
        langID,
        transaction);
      var informationContent = structureRepository.GetInformationListWithSortNo(applicationNodeID,
        transaction);
      List<NumberedObject> fileContent;
      // The choice between the cached and the uncached file list follows UseFileContentCache.
      if (repositoryStorage.UseFileContentCache == false)
      {
        fileContent = fileRepository.GetFileListWithSortNo(applicationNodeID,
          transaction);
      }
      else
      {
        fileContent = fileRepository.GetFileListWithSortNoUsingCache(applicationNodeID,
          transaction);
      }

      // ContentList is filled by kind: LDIs first, then informations, then files. Each item keeps
      // its SortNo for ordering.
      lumsearchApplication.ContentList.AddRange(langDepContent);
      lumsearchApplication.ContentList.AddRange(informationContent);
      lumsearchApplication.ContentList.AddRange(fileContent);

      return lumsearchApplication;
    }

    /// <summary>
    /// Liefert die Tabelle mit den Leuchtendaten für die LUMsearchImport
    /// Markierung der Artikel mit besonderem Flag für LumSearch (51) über UseInLumSearch 
    /// dieser wird in der Managementmanager-Besonderheiten-Tabelle gesetzt
    /// </summary>
    /// <returns></returns>
    /// <param name="removeUnusedArticles">falls Parameter true werden die Artikel entfernt, die nicht verwendet werden</param>
    public DataTable GetLuminaireTableForLumSearchImport(bool removeUnusedArticles, bool useTransaction)
    {// mit useTransaction
      // Builds the luminaire table without Example-status articles, with an added UseInLumSearch
      // column.
      var articleRepository = Locator.Resolve<ArticleRepository>();
      var structureRepo = Locator.Resolve<StructureRepository>();
      var info = new Information() { InformationTypeID = (int)InfoTypes.UseInLumsearch, DialDefined = 1, Content = "True" };
      var infosRemoveExtras = structureRepo.GetNodeIdsWithInformation(info, useTransaction);
      // alle Artikel mit Status-Filter Beispiele wegfiltern
      var luminaires = articleRepository.GetLuminaireTableWithoutStatus(ArticleStatus.Example, useTransaction);
      // lumsearch-Info-flag zum Artikel hinzufügen
      luminaires.Columns.Add("UseInLumSearch", typeof(bool));
      // The loop runs backwards so that RemoveAt does not shift rows that have not been visited
      // yet. Rows without an ArticleNodeID are always dropped, whatever removeUnusedArticles is.
      for (var i = luminaires.Rows.Count - 1; i >= 0; i--) // Rückwärts löschen
      {
        if (luminaires.Rows[i]["ArticleNodeID"] == DBNull.Value)
        {
          luminaires.Rows.RemoveAt(i);
          continue;
        }
        // Articles whose node appears in the list above get UseInLumSearch false, and all other
        // articles get true. The cast needs ArticleNodeID to hold a 32-bit integer.
        var useLumsearch = !infosRemoveExtras.Contains((int)luminaires.Rows[i]["ArticleNodeID"]);
        luminaires.Rows[i]["UseInLumSearch"] = useLumsearch;
        if (removeUnusedArticles && !useLumsearch)
        {
          luminaires.Rows.RemoveAt(i);
        }
      }
      return luminaires;
    }
    #endregion
  }
}
