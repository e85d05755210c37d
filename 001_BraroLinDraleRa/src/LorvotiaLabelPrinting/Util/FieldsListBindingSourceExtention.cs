/*
 * Gives XAML the sticker field-name list from CsvDataMapping.getStickerFields, so no
 * CsvDataMapping instance is needed and a new list is built on each evaluation.
 */
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Mapping;
using System.Windows.Markup;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util
{
    public class FieldsListBindingSourceExtention : MarkupExtension
    {
        #region Public Methods

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return CsvDataMapping.getStickerFields();
        }

        #endregion Public Methods
    }
}
