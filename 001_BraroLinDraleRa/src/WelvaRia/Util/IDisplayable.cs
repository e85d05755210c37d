/*
 * Gives an object a read-only name for display.
 */
namespace BraroLin.DraleRa.WelvaRia.Util
{
    internal interface IDisplayable
    {
        string DisplayName { get; }
    }
}
