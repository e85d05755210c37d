/*
 * Holds a collection of DataMapping entries and lists the auto-property names of
 * MarkingStickerBase. The static getStickerFields builds that name list afresh on each call from a
 * throwaway sticker instance, so binding code can read it without a CsvDataMapping object.
 */
using BraroLin.DraleRa.WelvaRia.Model.Print;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Mapping
{
    public class CsvDataMapping
    {
        #region Public Fields

        public ObservableCollection<DataMapping> DataMappings;

        #endregion Public Fields

        #region Public Constructors

        public CsvDataMapping()
        {
            // Starts empty, and ObservableCollection raises change notifications as entries are
            // added or removed.
            DataMappings = new ObservableCollection<DataMapping>();
            var stick = new MarkingStickerBase();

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
        /// Lists the data fields of MarkingStickerBase: the backing fields of its auto-properties,
        /// named after their properties.
        /// </summary>
        public static System.Collections.Generic.List<string> getStickerFields()
        {
            var stick = new MarkingStickerBase();

            // Only non-public instance fields are read, and private fields declared in base
            // classes of MarkingStickerBase are not returned by this call.
            FieldInfo[] myFields = stick.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            List<string> myFieldNames = new List<string>();
            // Ordinary private fields without this suffix are skipped, leaving only auto-property
            // storage.
            foreach (FieldInfo item in myFields.Where(f => f.Name.EndsWith(">k__BackingField")))
            {
                // A backing field named like <Price>k__BackingField becomes Price once the suffix
                // and the '<' are removed.
                myFieldNames.Add(item.Name.Replace(">k__BackingField", "").Replace("<", ""));
            }
            return myFieldNames;
        }

        #endregion Public Methods
    }
}
