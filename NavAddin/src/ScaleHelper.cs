/*
 * Keeps the scale list shown by the scale selector. Entry 0 shows the current map scale and the
 * rest are standard scales. SetScale replaces entry 0 when the map scale changes; replacing the
 * selected item makes a bound selector drop its selection, which NavModelExt.NavigationCompleted
 * then resets to 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace NavAddin
{
    public class ScaleHelper
    {
        private static readonly double[] StandardScales =
        {
            1000, 2500, 5000, 10000, 24000, 50000, 100000, 250000, 500000, 1000000, 2500000, 5000000, 10000000
        };

        private double _dCurrentScale = double.NaN;

        public ObservableCollection<string> ScaleItems { get; private set; }

        public ScaleHelper()
        {
            ScaleItems = new ObservableCollection<string>();
            ScaleItems.Add("");
            foreach (double d in StandardScales)
                ScaleItems.Add(FormatScale(d));
        }

        /// <summary>
        /// The scale of a list entry: entry 0 is the current map scale. NaN when there is none.
        /// </summary>
        public double GetScale(int iIndex)
        {
            if (iIndex == 0) return _dCurrentScale;
            if (iIndex < 0 || iIndex > StandardScales.Length) return double.NaN;
            return StandardScales[iIndex - 1];
        }

        /// <summary>
        /// Reads typed scale text such as "1:5,000", "1 : 5000" or "5000". NaN when it cannot.
        /// </summary>
        public double GetScale(string sScale)
        {
            if (string.IsNullOrWhiteSpace(sScale)) return double.NaN;
            string s = sScale.Trim();
            int i = s.IndexOf(':');
            if (i >= 0)
            {
                if (s.Substring(0, i).Trim() != "1") return double.NaN;
                s = s.Substring(i + 1).Trim();
            }
            double d;
            if (!double.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out d)) return double.NaN;
            if (d <= 0) return double.NaN;
            return d;
        }

        /// <summary>
        /// Puts the current map scale into entry 0 by replacing that item. Returns false when the
        /// scale is unchanged or not a scale.
        /// </summary>
        public bool SetScale(double dScale)
        {
            if (double.IsNaN(dScale) || dScale <= 0) return false;
            if (dScale == _dCurrentScale) return false;
            _dCurrentScale = dScale;
            ScaleItems[0] = FormatScale(dScale);
            return true;
        }

        private static string FormatScale(double dScale)
        {
            return "1:" + Math.Round(dScale).ToString("N0", CultureInfo.CurrentCulture);
        }
    }
}
