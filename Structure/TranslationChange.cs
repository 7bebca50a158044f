/*
 * Holds one edited translation value as a plain record: its ids, the values before and after the
 * edit, an arbitrary tag object and a type name, all of them settable after construction.
 */
namespace Structure {
    public class TranslationChange {
        /// <summary>
        /// Chains to the full constructor, so TypeName starts as an empty string instead of null.
        /// </summary>
        public TranslationChange( int id, int languageId, int typeId, int dialDefined, string oldValue, string newValue, object cellTag ) : this( id, languageId, typeId, dialDefined, oldValue, newValue, cellTag, string.Empty ) {}

        public TranslationChange( int id, int languageId, int typeId, int dialDefined, string oldValue, string newValue, object cellTag, string typeName ) {
            this.Id = id;
            this.LanguageId = languageId;
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.TypeId = typeId;
            this.DialDefined = dialDefined;
            this.CellTag = cellTag;
            this.TypeName = typeName;
        }

        public int    Id          { get; set; }
        public int    LanguageId  { get; set; }
        public int    TypeId      { get; set; }
        public int    DialDefined { get; set; }
        public string NewValue    { get; set; }
        public string OldValue    { get; set; }
        /// <summary>
        /// Typed as object with no check, so any value is kept and returned as given.
        /// </summary>
        public object CellTag     { get; set; }
        public string TypeName    { get; set; }
    }
}
