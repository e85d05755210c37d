using BraroLin.DraleRa.WelvaRia.Model.Print;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Mapping
{
    /// <summary>
    /// Holds the source-to-label field mappings and lists the label fields they can target.
    /// </summary>
    public class CsvDataMapping
    {
        #region Public Fields

        public ObservableCollection<DataMapping> DataMappings;

        #endregion Public Fields

        #region Public Constructors

        public CsvDataMapping()
        {
            DataMappings = new ObservableCollection<DataMapping>();
            var stick = new MarkingStickerBase();

            // The names collected here are never stored; only the collection above outlives the
            // constructor.
            FieldInfo[] myFields = stick.GetType().GetFields();
            List<string> myFieldNames = new List<string>();
            foreach (FieldInfo item in myFields)
            {
                myFieldNames.Add(item.Name.Replace(">k__BackingField", "").Replace("<", ""));
            }
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Lists public fields of MarkingStickerBase; auto-property backing fields are included
        /// only if reflection returns them as public.
        /// </summary>
        public static System.Collections.Generic.List<string> getStickerFields()
        {
            var stick = new MarkingStickerBase();

            FieldInfo[] myFields = stick.GetType().GetFields();
            List<string> myFieldNames = new List<string>();
            foreach (FieldInfo item in myFields)
            {
                // Turns a compiler backing-field name such as "<Code>k__BackingField" into "Code";
                // plain field names pass through unchanged.
                myFieldNames.Add(item.Name.Replace(">k__BackingField", "").Replace("<", ""));
            }
            return myFieldNames;
        }

        #endregion Public Methods
    }
}
