/*
 * Stores and loads Region nodes in the node and link structure, through the StructureRepository
 * resolved from Locator. Insert creates a new node, saves its infos and language-dependent infos,
 * links the region to each of its countries and links the pool top node to the region. Update
 * deletes the region's node, info and language-dependent info links, then rebuilds them the same
 * way on the existing node. Upsert picks between the two by ID. GetAll and GetTemplates find
 * region nodes under the pool and rebuild each one through GetById. Every method has an overload
 * without a transaction flag that passes DefaultUseTransaction.
 */
using System.Collections.Generic;
using System.Linq;
using Structure.RegionDEandNoResOutdoor.Container;
using StructureEnums;

namespace Structure.Repositories
{
  #region Using Directives

  

  #endregion
  /// <summary>
  ///   Stellt Zugriffsmethoden auf die Datenbankdateien bereit
  ///   fuer Objekte des Typs Region
  /// </summary>
  internal class RegionRepository : DataRepository
  {
    #region Fields

    /// <summary>
    /// Starts as true and changes only through the second constructor; every overload without a
    /// flag passes this value on.
    /// </summary>
    protected bool DefaultUseTransaction = true;

    #endregion

    #region Constructors

    public RegionRepository(DBI.DBI dbi)
      : base(dbi)
    {
    }

    public RegionRepository(DBI.DBI dbi,
      bool useTransaction)
      : base(dbi)
    {
      DefaultUseTransaction = useTransaction;
    }

    #endregion

    #region Properties

    #endregion

    #region Public Methods

    public int Insert(Region region)
    {
      return Insert(region,
        DefaultUseTransaction);
    }


    public int Insert(Region region,
      bool useTransaction)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      // The new node ID overwrites region.ID before anything is saved or linked, so the saves and
      // the links below use the new node.
      region.ID = structureRepository.CreateNewNode(
        region.NodeType,
        region.NodeSubType,
        string.Empty,
        useTransaction);
      // Set on every entry before SaveLangDepInfoList runs; Update sets it in the same place.
      foreach (var langDepInfo in region.LangDepInfos)
      {
        langDepInfo.SaveTranslations = true;
      }
      structureRepository.SaveInformationList(
        region,
        useTransaction);
      structureRepository.SaveLangDepInfoList(
        region,
        useTransaction);
      foreach (var country in region.Countries)
      {
        structureRepository.CreateLinkIfNotExists(
          region.ID,
          TableNames.Node,
          country.ID,
          TableNames.Node,
          0,
          useTransaction);
      }

      {
        // The pool top node becomes the parent of the region, which is how GetAll and GetTemplates
        // find it as a sub node of TopNode.Pool.
        structureRepository.CreateLinkIfNotExists(
          TopNode.Pool,
          TableNames.Node,
          region.ID,
          TableNames.Node,
          0,
          useTransaction);
      }
      return region.ID;
    }

    public void Update(Region region)
    {
      Update(region,
        DefaultUseTransaction);
    }

    public void Update(Region region,
      bool useTransaction)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      //Achtung!
      //region.ID wurde schon vorher überprüft
      structureRepository.DeleteAllNodeLinks(region.ID,
        useTransaction);
      structureRepository.DeleteAllInfoLinks(region.ID,
        useTransaction);
      structureRepository.DeleteAllLangDepInfoLinks(region.ID,
        useTransaction);
      foreach (var country in region.Countries)
      {
        structureRepository.CreateLinkIfNotExists(
          region.ID,
          TableNames.Node,
          country.ID,
          TableNames.Node,
          0,
          useTransaction);
      }
      foreach (var langDepInfo in region.LangDepInfos)
      {
        langDepInfo.SaveTranslations = true;
      }
      structureRepository.SaveInformationList(
        region,
        useTransaction);
      structureRepository.SaveLangDepInfoList(
        region,
        useTransaction);

      //pruefen, ob Ort im Poolknoten gelinked ist, im Falle eines externen
      //Import wird das haeufig nicht der Fall sein
      {
        // Linked again here because the pool link may be missing, and it is needed for GetAll to
        // find the region.
        structureRepository.CreateLinkIfNotExists(
          TopNode.Pool,
          TableNames.Node,
          region.ID,
          TableNames.Node,
          0,
          useTransaction);
      }
    }

    /// <summary>
    ///   Insert oder Update je nach Suchergebnis in der Datenbank
    /// </summary>
    public int Upsert(Region region)
    {
      return Upsert(region,
        DefaultUseTransaction);
    }

    /// <summary>
    ///   Insert oder Update je nach Suchergebnis in der Datenbank
    /// </summary>
    public int Upsert(Region region,
      bool useTransaction)
    {
      //Falls der Ort neu angelegt werden soll
      if (region.ID == -1)
      {
        // An ID of -1 marks a region that is not stored yet; Insert replaces it with the new node
        // ID and returns that. Any other ID is updated in place and returned unchanged.
        return Insert(region,
          useTransaction);
      }
        //Ort existiert schon und soll aktualisiert werden
      Update(region,
        useTransaction);
      return region.ID;
    }

    public void Delete(Region region)
    {
      Delete(region,
        DefaultUseTransaction);
    }

    public void Delete(Region region,
      bool useTransaction)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      // Removes links and language-dependent info links only; the node itself is not deleted here,
      // and the two clean-up calls run only after all links are gone.
      structureRepository.DeleteLinks(region.ID,
        useTransaction);
      structureRepository.DeleteNodeLinks(region.ID,
        useTransaction);
      structureRepository.DeleteAllLangDepInfoLinks(region.ID,
        useTransaction);
      structureRepository.CleanUpDatabase(useTransaction);
      structureRepository.CleanUpUnusedInfos(useTransaction);
    }

    /// <summary>
    ///   Gibt eine Liste von RegionsNodes zurück.
    /// </summary>
    public IEnumerable<Region> GetAll()
    {
      return GetAll(DefaultUseTransaction);
    }

    /// <summary>
    ///   Gibt eine Liste von RegionsNodes zurück.
    /// </summary>
    public IEnumerable<Region> GetAll(bool useTransaction)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      var nodes = structureRepository.GetSubNodes(TopNode.Pool,
        (int) NodeTypes.Region,
        useTransaction);

      // Select is lazy, so GetById runs only when the result is enumerated, and runs again each
      // time it is enumerated.
      var regions = nodes.Select(node => GetById(node.Id,
        useTransaction));
      return regions;
    }

    public IEnumerable<Region> GetTemplates(bool useTransaction)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      // Same as GetAll, but only region nodes that also have the RegionCountryTemplate sub type.
      var nodes = structureRepository.GetSubNodes(TopNode.Pool,
        (int) NodeTypes.Region, (int) NodeSubTypes.RegionCountryTemplate,
        useTransaction);

      var regions = nodes.Select(node => GetById(node.Id,
        useTransaction));
      return regions;
    }

    /// <summary>
    ///   Gibt RegionsNodes zurück.
    /// </summary>
    public Region GetById(int nodeId)
    {
      return GetById(nodeId,
        DefaultUseTransaction);
    }

    /// <summary>
    ///   Gibt RegionNodes zurück.
    /// </summary>
    public Region GetById(int nodeId,
      bool useTransaction)
    {
      var structureRepository = Locator.Resolve<StructureRepository>();
      var countryRepository = Locator.Resolve<CountryRepository>();

      //neue Instanzen erzeugen
      var region = new Region
      {
        ID = nodeId,
        NodeType = structureRepository.GetNodeTypeId(nodeId,
          useTransaction),       
        Infos = structureRepository.GetInformationList(nodeId,
          useTransaction),
        LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeId,
          0,
          useTransaction)
      };

      // The countries are the Country-type sub nodes of the region, each loaded through
      // CountryRepository.GetById and added to region.Countries.
      var countries = structureRepository.GetSubNodes(nodeId,
        (int) NodeTypes.Country,
        useTransaction).Select(node => countryRepository.GetById(node.Id));

      foreach (var country in countries)
      {
        region.Countries.Add(country);
      }

      return region;
    }
    #endregion
  }
}
