// Stand-in for the platform's DicomFileAPI and Utils2020 helpers that read values from an
// instance's DICOM header.
using System;
using System.Globalization;
using Dicom;
using NovelImageObjectNS;

namespace DicomFileAPI
{
    public static class DcmFun
    {
        /// <summary>
        /// Collimator/Grid Name (0018,1180), trimmed.
        /// </summary>
        public static string GetCollimatorName(NovelInstance inst)
        {
            return inst.GetHeaderValue(new DicomTag(0x0018, 0x1180)).Trim();
        }

        /// <summary>
        /// Radionuclide Half Life (0018,1075) in seconds, 0 when missing; the radionuclide's Code
        /// Meaning (0008,0104) goes into strIsotope.
        /// </summary>
        public static float GetIsotopHalfLifeToS(NovelInstance inst, ref string strIsotope)
        {
            strIsotope = inst.GetHeaderValue(new DicomTag(0x0008, 0x0104));

            float fHalfLife;
            if (!float.TryParse(inst.GetHeaderValue(new DicomTag(0x0018, 0x1075)), NumberStyles.Float,
                CultureInfo.InvariantCulture, out fHalfLife))
            {
                return 0.0f;
            }
            return fHalfLife;
        }
    }
}

namespace Utils2020
{
    public static class utils
    {
        /// <summary>
        /// Acquisition Date (0008,0022) and Time (0008,0032); DateTime.MinValue when the date is
        /// missing.
        /// </summary>
        public static DateTime getAcquisitionDateTime(NovelInstance inst)
        {
            DateTime dtDate;
            if (!DateTime.TryParseExact(inst.GetHeaderValue(new DicomTag(0x0008, 0x0022)), "yyyyMMdd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate))
            {
                return DateTime.MinValue;
            }

            // TM is HHMMSS.FFFFFF, any trailing part of which may be left out.
            string strTime = inst.GetHeaderValue(new DicomTag(0x0008, 0x0032)).Replace(":", "");
            int nHour = ParsePart(strTime, 0);
            int nMinute = ParsePart(strTime, 2);
            int nSecond = ParsePart(strTime, 4);
            double fFraction = 0.0;
            if (strTime.Length > 6)
            {
                double.TryParse("0" + strTime.Substring(6), NumberStyles.Float, CultureInfo.InvariantCulture, out fFraction);
            }

            return dtDate.AddHours(nHour).AddMinutes(nMinute).AddSeconds(nSecond + fFraction);
        }

        private static int ParsePart(string strTime, int nStart)
        {
            int nValue = 0;
            if (strTime.Length >= nStart + 2)
            {
                int.TryParse(strTime.Substring(nStart, 2), out nValue);
            }
            return nValue;
        }
    }
}
