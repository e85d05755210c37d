/*
 * Holds shared numeric settings of the connector as static read-only values.
 */
namespace BraroLin.DraleRa.NetworkConnector
{
    static class Consts
    {
        internal readonly static int NetworkTimeout = 60000;
        internal readonly static int IsmpNomenclatureLimit = 500;
    }
}
