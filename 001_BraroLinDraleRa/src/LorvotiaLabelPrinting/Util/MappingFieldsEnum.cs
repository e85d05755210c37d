/*
 * Lists the fields a value can be mapped to: GTIN, product name, and numbered string, integer,
 * double, date and date-time slots, counted from Gtin at zero.
 */
namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Util
{
    public enum MappingFieldsEnum
    {
        Gtin,
        ProductName,
        StringField1,
        StringField2, 
        StringField3,
        StringField4, 
        StringField5, 
        StringField6,
        IntegerField1,
        IntegerField2,
        IntegerField3,
        IntegerField4,
        DoubleField1,
        DoubleField2,
        DoubleField3,
        DoubleField4,
        DateField1,
        DateField2,
        DateField3,
        DateField4,
        DateTimeField1,
        DateTimeField2
    }
}
