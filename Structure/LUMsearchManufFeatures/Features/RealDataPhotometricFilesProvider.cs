/*
 * Gathers photometric files from the article and its whole geometry tree. It takes the article's
 * own files and the files of its geometries, geometry optionals, geometry combis and combi
 * optionals, recursing through combis nested in combis and in combi optionals. The pieces are
 * unioned, filtered to the LUMSEARCHPHOTOMETRIC category and made distinct with FileComparer. A
 * null list anywhere throws inside the try, either at the call or while ToList enumerates, and the
 * method then returns an empty list.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  [Serializable]
  public class RealDataPhotometricFilesProvider : IPhotometricFilesProvider
  {
    public List<File> GetFiles(Article articleReference)
    {
      try
      {
        var articleFiles = articleReference.Files;
        var geometryFiles = articleReference.Geometries.SelectMany(geometry => geometry.Files);
        var geometryOptionalFiles = this.GetFilesFromGeometryOptionals(articleReference.GeometryOptionals);
        var geometryCombiFiles = this.GetFilesFromGeometryCombis(articleReference.GeometryCombis);
        var geometryCombiOptionalFiles = this.GetFilesGeometryCombiOptionals(articleReference.GeometryCombiOptionals);

        // Union already drops duplicates by default equality. Filtering runs after the union, and
        // FileComparer then removes the photometric files it considers equal.
        return articleFiles.Union(geometryFiles).Union(geometryOptionalFiles).Union(geometryCombiFiles).Union(geometryCombiOptionalFiles).Where(file => file.FileCategory == Enums.FileCategory.LUMSEARCHPHOTOMETRIC).Distinct(new FileComparer()).ToList();
      }
      catch
      {
        return new List<File>();
      }
    }

    private IEnumerable<File> GetFilesFromGeometryOptionals(List<GeometryOptional> geometryOptional)
    {
      // Takes both the optionals' own files and the files of the geometries inside each optional.
      var fromOptionals = geometryOptional.SelectMany(optional => optional.Files);
      var fromSubGeometries = geometryOptional.SelectMany(optional => optional.Geometries.SelectMany(geometry => geometry.Files));
      return fromOptionals.Union(fromSubGeometries);
    }

    /// <summary>
    /// Mutually recursive with the two other helpers. Recursion stops only at combis whose nested
    /// combi and combi optional lists are empty, and because the sequences are deferred it runs
    /// during enumeration.
    /// </summary>
    private IEnumerable<File> GetFilesFromGeometryCombis(List<GeometryCombi> geometryCombis)
    {
      var fromCombis = geometryCombis.SelectMany(combi => combi.Files);
      var fromSubGeometries = geometryCombis.SelectMany(combi => combi.Geometries.SelectMany(geometry => geometry.Files));
      var fromSubCombiInCombi = geometryCombis.SelectMany(combi => this.GetFilesFromGeometryCombis(combi.GeometryCombis));
      var fromSubOptionalInCombi = geometryCombis.SelectMany(combi => this.GetFilesFromGeometryOptionals(combi.GeometryOptionals));
      var fromSubCombiOptionalInCombi = geometryCombis.SelectMany(combi => this.GetFilesGeometryCombiOptionals(combi.GeometryCombiOptionals));
      return fromCombis.Union(fromSubGeometries).Union(fromSubCombiInCombi).Union(fromSubOptionalInCombi).Union(fromSubCombiOptionalInCombi);
    }

    private IEnumerable<File> GetFilesGeometryCombiOptionals(List<GeometryCombiOptional> geometryCombiOptionals)
    { 
      var fromOptionals = geometryCombiOptionals.SelectMany(combiOptional => combiOptional.Files);
      // A combi optional contributes its own files plus everything reached through its combis,
      // including optionals further down.
      var fromSubCombis = geometryCombiOptionals.SelectMany(combiOptional => this.GetFilesFromGeometryCombis(combiOptional.GeometryCombis));
      return fromOptionals.Union(fromSubCombis);
    }
  }
}
