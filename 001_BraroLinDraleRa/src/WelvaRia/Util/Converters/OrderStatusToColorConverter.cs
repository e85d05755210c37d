/*
 * One-way WPF converter that maps an order status to a color name. CREATED, PENDING and APPROVED
 * give Yellow; READY gives LightGreen; DECLINED, CLOSED and EXPIRED give LightPink; any other
 * value gives White.
 */
using System.Globalization;
using System.Windows.Data;

namespace BraroLin.DraleRa.WelvaRia.Util.Converters
{
    class OrderStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Matching is exact and case-sensitive on value.ToString(), so "ready" gives White; a
            // null value throws NullReferenceException here.
            string orderStatus = value.ToString();
            
            if (value.ToString().Equals("CREATED"))
            {
                return "Yellow";
            }

            if (value.ToString() == "PENDING")
            {
                return "Yellow";
            }

            if(value.ToString() == "APPROVED")
            {
                return "Yellow";
            }

            if (value.ToString() == "DECLINED")
            {
                return "LightPink";
            }

            if (value.ToString() == "CLOSED")
            {
                return "LightPink";
            }

            if (value.ToString().Equals("READY"))
            {
                return "LightGreen";
            }

            if (value.ToString() == "EXPIRED")
            {
                return "LightPink";
            }

            return "White";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack always throws, so the converter works only in one-way bindings.
            throw new System.NotImplementedException();
        }
    }
}
