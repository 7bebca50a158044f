/*
 * Reads a search table from an XML export, or from the matching XML inside a zip archive, and
 * pushes one SearchRow per record to an Rx observer. ReadXmlAsync sets the table name and then
 * extracts the archive before returning, because the name is needed to find the file. Each
 * subscription then parses the file on a new thread in ReadXmlFile. The language id comes from the
 * digits in the file name and is part of every record's element name. Dispose cancels the latest
 * subscription and deletes any extracted files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using SearchTableWorksEnums;

namespace Dial.Catalogues.SearchTableRx
{
    public class SearchTableXmlReader : IDisposable
    {
        private string _filePath;
        private CancellationDisposable _cancellation;
        private ZipTempDecompressor _zipDecompressor;
        private string _searchTableName;

        public SearchTableXmlReader(string filePath)
        {
            // The extension check ignores case, so .XML and .Zip are accepted as well.
            if (!filePath.ToLower().EndsWith(".xml") && !filePath.ToLower().EndsWith(".zip"))
            {
                throw new ArgumentException("Please provide a xml or zip file");
            }

            if (!File.Exists(filePath))
            {
                throw new ArgumentException("File not found: " + filePath);
            }

            _filePath = filePath;
        }

        public IObservable<SearchRow> ReadXmlAsync(bool isLampSearchTable = false)
        {
            _searchTableName = isLampSearchTable ? "LampSearchTable" : "SearchTable";

            // After extraction _filePath points to the XML, so a later call does not unzip again.
            if (_filePath.ToLower().EndsWith(".zip"))
            {
                UnzipSearchTable();
            }

            var observable = Observable.Create<SearchRow>(obs =>
                                                          {
                                                              // Each subscription overwrites this field, so
                                                              // Dispose reaches only the most recent one.
                                                              _cancellation = new CancellationDisposable();
                                                              var data = new Tuple<IObserver<SearchRow>, CancellationDisposable>(obs, _cancellation);
                                                              NewThreadScheduler.Default.Schedule(data, ReadXmlFile);
                                                              return _cancellation;
                                                          });

            return observable;
        }

        private void UnzipSearchTable()
        {
            _zipDecompressor = new ZipTempDecompressor();

            var fileList = _zipDecompressor.DecompressToDirectory(_filePath);
            // Matches a name such as searchtable(7).xml, at the start or after a slash, with one
            // to four digits; First throws if no extracted file matches.
            var reg = new Regex(@"(^|[\\/])" + _searchTableName.ToLower() + @"\([0-9]{1,4}\)\.xml$");
            _filePath = fileList.First(s => reg.IsMatch(s.ToLower()));

            if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
            {
                throw new FileNotFoundException(_searchTableName + "(langId).xml not found in Zipfile");
            }
        }

        private IDisposable ReadXmlFile(IScheduler scheduler, Tuple<IObserver<SearchRow>, CancellationDisposable> args)
        {
            // Uses _filePath as replaced by UnzipSearchTable when a zip was given.
            var languageId = GetLanguagedIdFromFileName(_filePath);

            IObserver<SearchRow> observer = args.Item1;
            CancellationDisposable token = args.Item2;

            using (var fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var xmlReader = new XmlTextReader(fileStream);
                // A null resolver keeps the reader from fetching external resources such as DTDs.
                xmlReader.XmlResolver = null;

                try
                {
                    xmlReader.ReadStartElement("DocumentElement");
                    xmlReader.Read(); //First Element

                    // Records are elements named table name plus language id, e.g. SearchTable7;
                    // the first other element ends the loop.
                    while (xmlReader.LocalName == _searchTableName + languageId)
                    {
                        var searchRow = new SearchRow();

                        // Each Read and MoveToContent pair steps to the next child; the expected
                        // order is ArticleNodeId, ProductPart, Category, content elements,
                        // ParentId.
                        xmlReader.ReadStartElement(_searchTableName + languageId);
                        xmlReader.Read();
                        xmlReader.MoveToContent(); // ArticleNodeId

                        searchRow.ArticleNodeId = xmlReader.ReadElementContentAsInt();
                        xmlReader.Read();
                        xmlReader.MoveToContent(); // ProductPart

                        searchRow.ProductPart =
                            (ProductParts) Enum.Parse(typeof (ProductParts), xmlReader.ReadElementContentAsString());

                        xmlReader.Read();
                        xmlReader.MoveToContent(); // Category

                        SetCategory(xmlReader, searchRow);

                        // content
                        xmlReader.Read();
                        xmlReader.MoveToContent();
                        ReadContent(xmlReader, searchRow);
                        
                        // ReadContent stops on the first element that is not Id, NumericValue or
                        // Value, which must be ParentId.
                        searchRow.ParentId = xmlReader.ReadElementContentAsInt();

                        xmlReader.ReadEndElement();

                        observer.OnNext(searchRow);
                        xmlReader.Read();                        
                    }
                }
                catch (Exception ex)
                {
                    // A malformed record or an unknown enum name stops reading; rows already sent
                    // stay delivered.
                    observer.OnError(ex);
                }

                xmlReader.Close();
                observer.OnCompleted();
            }

            return token;
        }

        private static void SetCategory(XmlTextReader xmlReader, SearchRow searchRow)
        {
            string nodeContent = xmlReader.ReadElementContentAsString();
            var category = default(SearchCategories);

            // Parsing ignores case; text that is no member but contains AdditionalText still maps
            // to AdditionalText.
            bool success = Enum.TryParse(nodeContent, true, out category);

            if (success)
            {
                searchRow.Category = category;
            }
            else if (nodeContent.Contains("AdditionalText"))
            {
                searchRow.Category = SearchCategories.AdditionalText;
            }
            else
            {
                throw new ArgumentException(string.Format("Der angeforderte Wert {0} konnte nicht gefunden werden.", nodeContent));
            }

            // For AdditionalText the raw element text is kept in CategoryString, since the enum
            // alone loses it.
            if (searchRow.Category == SearchCategories.AdditionalText)
            {
                searchRow.CategoryString = nodeContent;
            }
        }

        /// <summary>
        /// Reads the one or more content elements of a record; CategoryType ends as the kind of the
        /// last one read, and the reader is left on the element after them.
        /// </summary>
        private static void ReadContent(XmlTextReader xmlReader, SearchRow searchRow)
        {
            var nodeNameArray = new[] {"Id", "NumericValue", "Value"};
            while (nodeNameArray.Contains(xmlReader.LocalName))
            {
                if (xmlReader.LocalName == "Value")
                {
                    searchRow.CategoryType = CategoryType.Value;
                    searchRow.Value = new Option<string>(xmlReader.ReadElementContentAsString());
                }

                if (xmlReader.LocalName == "Id")
                {
                    searchRow.CategoryType = CategoryType.NodeId;
                    searchRow.NodeId = new Option<int>(xmlReader.ReadElementContentAsInt());
                }

                if (xmlReader.LocalName == "NumericValue")
                {
                    searchRow.CategoryType = CategoryType.Numeric;
                    searchRow.Numeric = new Option<double>(xmlReader.ReadElementContentAsDouble());
                }

                xmlReader.Read();
                xmlReader.MoveToContent();
            }
        }

        /// <summary>
        /// Gibt die LanguageId aus einer SearchTable-XML extrahiert aus dem Dateinamen zurück
        /// </summary>
        private static int GetLanguagedIdFromFileName(string fileName)
        {
            // Takes the text between the last '(' and last ')': for SearchTable(7).xml start is
            // 11, end is 13, and Substring(12, 1) gives 7; int.Parse throws if that text is not a
            // number.
            var start = fileName.LastIndexOf('(');
            var end = fileName.LastIndexOf(')');
            var langIdString = fileName.Substring(start + 1, end - start - 1);

            return int.Parse(langIdString);
        }

        public void Dispose()
        {
            // Cancels the token of the latest subscription before the extracted files are deleted.
            if (_cancellation != null && !_cancellation.IsDisposed)
            {
                _cancellation.Dispose();
            }

            if (_zipDecompressor != null)
            {
                _zipDecompressor.Dispose();
            }
        }
    }
}
