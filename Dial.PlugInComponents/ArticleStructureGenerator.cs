/*
 * Builds an in-memory catalogue of articles, groups, equipment, lamps, regions and LED modules
 * from a search-table XML file. ReadArticles first replaces all six collections with new empty
 * dictionaries. It then subscribes to the reader's row stream and routes each row by its
 * ProductPart to a static factory, which creates or updates entries in these shared dictionaries.
 * In lamp mode, rows are keyed as lamps instead of articles, and only lamp and group rows are
 * kept. Completion stamps DataTimestamp and raises StructureCreated; a stream error logs and
 * raises the same event without touching the timestamp.
 */
using System;
using System.Collections.Concurrent;
using Dial.Catalogues.SearchTableRx;
using Dial.Infrastructure.Logging;
using Dial.Infrastructure.Logging.Impl;
using Dial.PlugInComponents.Factories;
using Dial.PlugInComponents.Model;
using SearchTableWorksEnums;

namespace Dial.PlugInComponents
{
    public class ArticleStructureGenerator
    {
        private readonly string _stFilePath;
        /// <summary>
        /// InitCollections replaces each collection rather than clearing it, so a reference taken
        /// from a property before a later ReadArticles call keeps pointing at the previous load.
        /// </summary>
        private ConcurrentDictionary<int, Article> _articles;
        private ConcurrentDictionary<string, Group> _groups;
        private ConcurrentDictionary<int, Equipment> _equipments;
        private ConcurrentDictionary<int, Lamp> _lamps;
        private ConcurrentDictionary<int, Region> _regions;
        private ConcurrentDictionary<int, Leo> _leos;
        /// <summary>
        /// Set only when the row stream completes. After an error it keeps the previous load's
        /// value, or default(DateTime) if no load has completed yet.
        /// </summary>
        private DateTime _dataTimestamp;
        private ILogger _logger;

        public ConcurrentDictionary<int, Article> Articles => _articles;
        public ConcurrentDictionary<string, Group> Groups => _groups;
        public ConcurrentDictionary<int, Equipment> Equipments => _equipments;
        public ConcurrentDictionary<int, Lamp> Lamps => _lamps;
        public ConcurrentDictionary<int, Region> Regions => _regions;
        public ConcurrentDictionary<int, Leo> Leos => _leos;

        public DateTime DataTimestamp => _dataTimestamp;

        public ArticleStructureGenerator(string stFilePath)
        {
            _stFilePath = stFilePath;
            
            AsyncLoggerTextFactory loggerFactory = new AsyncLoggerTextFactory("ArticleStructureGenerator.txt");
            _logger = loggerFactory.Create("ArticleStructureGeneratorLogger");
        }
        
        /// <summary>
        /// Returns once the subscription is set up; the dictionaries are complete only when
        /// StructureCreated is raised. Calling it again discards the previous results because
        /// InitCollections runs first.
        /// </summary>
        public void ReadArticles(bool isLampSearchTable = false)
        {
            InitCollections();

            var searchTableReader = new SearchTableXmlReader(_stFilePath);
            var observable = searchTableReader.ReadXmlAsync(isLampSearchTable);

            if(isLampSearchTable)
            {
                // The error handler raises StructureCreated too, so subscribers are notified on
                // failure as well. They can tell the two cases apart only by DataTimestamp not
                // changing and by the log entry.
                observable.Subscribe(ReadSearchRowLamps, ex => { _logger.Error(ex, "The lamp data seems to be invalid."); InvokeStructureCretad(); }, Done);
            }
            else
            {
                observable.Subscribe(ReadSearchRow, ex => { _logger.Error(ex, "The luminaire data seems to be invalid."); InvokeStructureCretad(); }, Done);
            }
        }

        private void Done()
        {
            _dataTimestamp = DateTime.Now;
            InvokeStructureCretad();
        }
        public event Action StructureCreated;
        private void InvokeStructureCretad()
        {
            // Copying the event to a local reads the delegate once, so the null check and the call
            // see the same value even if a handler is removed meanwhile.
            Action handler = StructureCreated;
            handler?.Invoke();
        }

        private void ReadSearchRow(SearchRow searchRow)
        {
            // Every row, whatever its part, first ensures that an article for its ArticleNodeId
            // exists, so group and equipment rows have an article to attach to.
            var article = ArticleFactory.GetOrCreateArticle(_articles, searchRow.ArticleNodeId);

            // Matches on the enum member's name, so any ProductParts member whose name contains
            // Group goes to GroupFactory and never reaches the switch.
            if(searchRow.ProductPart.ToString().Contains("Group"))
            {
                GroupFactory.ReadGroupElement(_groups, article, searchRow);
                return;
            }

            switch(searchRow.ProductPart)
            {
                case ProductParts.Article:
                    ArticleFactory.ReadArticle(article, searchRow);
                    break;
                case ProductParts.Equipment:
                    EquipmentFactory.ReadEquipment(_equipments, _lamps, article, searchRow);
                    break;
                case ProductParts.ProductInformation:
                case ProductParts.Lamp:
                    LampFactory.ReadLamps(_lamps, article, searchRow);
                    break;
                case ProductParts.Region:
                    RegionFactory.ReadRegion(_regions, article, searchRow);
                    break;
                case ProductParts.LED_Module:
                    LeoFactory.ReadLeo(_leos, article, searchRow);
                    break;
                case ProductParts.LED_Modul2:
                    break;
            }
        }
        
        private void ReadSearchRowLamps(SearchRow searchRow)
        {
            // In lamp mode ArticleNodeId identifies a lamp, so rows fill the lamp dictionary and
            // groups attach to lamps. All parts other than groups, ProductInformation and Lamp are
            // ignored.
            var lamp = LampFactory.GetOrCreateLamp(_lamps, searchRow.ArticleNodeId);

            if(searchRow.ProductPart.ToString().Contains("Group"))
            {
                GroupFactory.ReadGroupElement(_groups, lamp, searchRow);
                return;
            }

            switch(searchRow.ProductPart)
            {
                case ProductParts.ProductInformation:
                case ProductParts.Lamp:
                    LampFactory.ReadLamps(lamp, searchRow);
                    break;
            }
        }

        private void InitCollections()
        {
            _articles = new ConcurrentDictionary<int, Article>();
            _groups = new ConcurrentDictionary<string, Group>();
            _equipments = new ConcurrentDictionary<int, Equipment>();
            _lamps = new ConcurrentDictionary<int, Lamp>();
            _regions = new ConcurrentDictionary<int, Region>();
            _leos = new ConcurrentDictionary<int, Leo>();
        }
    }
}
