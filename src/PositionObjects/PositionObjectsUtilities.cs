/*
 * Reads position-object fields from XML attributes and writes IPositionObject values back as
 * single <Object .../> elements. Each ConvertTo method reads one attribute through
 * XmlUtilites.GetXmlAttribute and treats a null or empty value as absent. The Add... helpers emit
 * nothing for a null value, so an unset property leaves no attribute and reads back as null.
 * Numbers go through CultureInfo.InvariantCulture both ways, so a value written under one culture
 * parses the same under another.
 */
using System;
using System.Xml;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using System.Globalization;

namespace Lornevia.CommonAndInterfaces.Utility.PositionObjects
{
    public static class PositionObjectsUtilities
    {
        /// <summary>
        /// An empty attribute is returned as null rather than "", so a comment saved as an empty
        /// string reads back as null.
        /// </summary>
        public static string ConvertToString(XmlNode node, string attribute)
        {
            string xmlAttribute = XmlUtilites.GetXmlAttribute(node, attribute);

            if (!string.IsNullOrEmpty(xmlAttribute))
            {
                return xmlAttribute;
            }
            return null;
        }
        public static Nullable<double> ConvertToDouble(XmlNode node, string attribute)
        {
            string xmlAttribute = XmlUtilites.GetXmlAttribute(node, attribute);

            if (!string.IsNullOrEmpty(xmlAttribute))
            {
                return Convert.ToDouble(xmlAttribute, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Text outside the int range makes Convert.ToInt32 throw an OverflowException, and a
        /// fraction such as "1.5" throws a FormatException.
        /// </summary>
        public static Nullable<int> ConvertToInt(XmlNode node, string attribute)
        {
            string xmlAttribute = XmlUtilites.GetXmlAttribute(node, attribute);

            if (!string.IsNullOrEmpty(xmlAttribute))
            {
                return Convert.ToInt32(xmlAttribute, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// A negative value such as "-1" cannot be a uint and makes Convert.ToUInt32 throw.
        /// </summary>
        public static Nullable<uint> ConvertToUInt(XmlNode node, string attribute)
        {
            string xmlAttribute = XmlUtilites.GetXmlAttribute(node, attribute);

            if (!string.IsNullOrEmpty(xmlAttribute))
            {
                return Convert.ToUInt32(xmlAttribute, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Accepts "True" or "False" in any case, which is what MakePositionObjectXml writes for
        /// isobjecthighlighted.
        /// </summary>
        public static Nullable<bool> ConvertToBoolean(XmlNode node, string attribute)
        {
            string xmlAttribute = XmlUtilites.GetXmlAttribute(node, attribute);

            if (!string.IsNullOrEmpty(xmlAttribute))
            {
                return Convert.ToBoolean(xmlAttribute, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// A missing or empty attribute gives NoAlarm, not null, because the return type is not
        /// nullable.
        /// </summary>
        public static SaAlarmState ConvertToAlarmState(XmlNode node, string attribute)
        {
            string xmlAttribute = XmlUtilites.GetXmlAttribute(node, attribute);

            if (string.IsNullOrEmpty(xmlAttribute))
            {
                return SaAlarmState.NoAlarm;
            }
            SaAlarmState retVal = SaAlarmState.NoAlarm;
            // Only the exact strings "0", "1" and "2" are matched; any other text, such as "3" or
            // " 1", falls through and keeps NoAlarm.
            switch (xmlAttribute)
            {
                case "0":
                    retVal = SaAlarmState.NoAlarm;
                    break;
                case "1":
                    retVal = SaAlarmState.Attention;
                    break;
                case "2":
                    retVal = SaAlarmState.Alarm;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Maps "T" to Target and "M" to Mark; any other text, including lowercase "t", gives null.
        /// </summary>
        public static Nullable<PositionObjectType> ConvertToType(XmlNode node, string attribute)
        {
            string xmlAttribute = XmlUtilites.GetXmlAttribute(node, attribute);
            if (string.IsNullOrEmpty(xmlAttribute))
            {
                return null;
            }
            switch (xmlAttribute)
            {
                case "T":
                    return PositionObjectType.Target;
                case "M":
                    return PositionObjectType.Mark;
            }
            return null;
        }

        /// <summary>
        /// Adds a double attribute to an xml tag, e.g <Tag attribute="1.5">.
        /// Note, if no value the attribute will be missing. 
        /// </summary>
        public static string AddNullableDoubleXmlAttribute(string attributeName, Nullable<double> attributeValue)
        {
            // Returning "" instead of an attribute lets MakePositionObjectXml concatenate every
            // helper's result without checking for null.
            if (attributeValue == null)
            {
                return "";
            }
            else
            {
                // The leading space separates this attribute from the text before it in the tag,
                // e.g. " range='12.5'".
                return " " + attributeName + "='" + attributeValue.Value.ToString(CultureInfo.InvariantCulture) + "'"; // CultureInfo needed
            }
        }

        /// <summary>
        /// Adds a int attribute to an xml tag, using "int" format e.g <Tag attribute="123">.
        /// Note, if no value the attribute will be missing. 
        /// </summary>
        public static string AddNullableIntXmlAttribute(string attributeName, Nullable<int> attributeValue)
        {
            if (attributeValue == null)
            {
                return "";
            }
            else
            {
                return " " + attributeName + "='" + attributeValue.Value.ToString(CultureInfo.InvariantCulture) + "'";
            }
        }

        /// <summary>
        /// Adds a uint attribute to an xml tag, using "uint" format e.g <Tag attribute="123">.
        /// Note, if no value the attribute will be missing. 
        /// </summary>
        public static string AddNullableUIntXmlAttribute(string attributeName, Nullable<uint> attributeValue)
        {
            if (attributeValue == null)
            {
                return "";
            }
            else
            {
                return " " + attributeName + "='" + attributeValue.Value.ToString(CultureInfo.InvariantCulture) + "'";
            }
        }

        /// <summary>
        /// The value is escaped for an XML attribute, so a comment containing ' or &lt; reads back unchanged.
        /// </summary>
        public static string AddNullableStringXmlAttribute(string attributeName, string attributeValue)
        {
            if (attributeValue == null)
            {
                return "";
            }
            else
            {
                return " " + attributeName + "='" + System.Security.SecurityElement.Escape(attributeValue) + "'";
            }
        }

        /// <summary>
        /// Make the xml for a position object used for the Save/Retrieve functionality.
        /// </summary>
        /// <param name="positionObject">The position object to make xml for.</param>
        /// <returns>The XML</returns>
        public static string MakePositionObjectXml(IPositionObject positionObject)
        {
            // Each helper returns either "" or a string starting with a space, so the pieces join
            // directly in the fixed order id, uid, range, bearing, depth, lat, lon, rate, course,
            // speed, comments, isobjecthighlighted.
            string strType = GetObjectType(positionObject);
            string strId = AddNullableIntXmlAttribute("id", positionObject.ReusableIdentifier);
            string strUid = AddNullableUIntXmlAttribute("uid", positionObject.UniqueIdentifier);

            string strRng = AddNullableDoubleXmlAttribute("range", positionObject.Range);
            string strBrg = AddNullableDoubleXmlAttribute("bearing", positionObject.Bearing);
            string strDep = AddNullableDoubleXmlAttribute("depth", positionObject.AbsoluteDepth);
            string strLat = AddNullableDoubleXmlAttribute("lat", positionObject.Latitude);
            string strLon = AddNullableDoubleXmlAttribute("lon", positionObject.Longitude);
            string strRat = AddNullableDoubleXmlAttribute("rate", positionObject.SinkRate);
            string strCou = AddNullableDoubleXmlAttribute("course", positionObject.Course);
            string strSpd = AddNullableDoubleXmlAttribute("speed", positionObject.Speed);

            string strCom = AddNullableStringXmlAttribute("comments", positionObject.Comments);
            // Convert.ToString turns a null IsObjectHighlighted into an empty string, not null, so
            // isobjecthighlighted='' is still written, and ConvertToBoolean reads it back as null;
            // true and false are written as "True" and "False".
            string strHil = AddNullableStringXmlAttribute("isobjecthighlighted", Convert.ToString(positionObject.IsObjectHighlighted));


            // The type and alarmstate attributes are always written, and alarmstate holds the
            // enum's numeric value.
            return "<Object type='" + strType + "'" + strId + strUid + strRng + strBrg + strDep + strLat + strLon + strRat + strCou + strSpd + strCom + strHil + " alarmstate='" + (int)positionObject.AlarmState + "'/>";
        }

        private static string GetObjectType(IPositionObject positionObject)
        {
            // A null Type, or any value other than Mark or Target, is written as "M", so it reads
            // back through ConvertToType as Mark.
            string strType = "M";
            switch (positionObject.Type)
            {
                case PositionObjectType.Mark:
                    strType = "M";
                    break;
                case PositionObjectType.Target:
                    strType = "T";
                    break;
            }
            return strType;
        }

        /// <summary>
        /// Writes only type, uid, range, bearing and alarm state, leaving out latitude, longitude,
        /// depth, motion and comments.
        /// </summary>
        public static string MakePositionObjectRelativePositionXml(IPositionObject positionObject)
        {
            string strType = GetObjectType(positionObject);
            string strUid = AddNullableUIntXmlAttribute("uid", positionObject.UniqueIdentifier);
            string strRng = AddNullableDoubleXmlAttribute("range", positionObject.Range);
            string strBrg = AddNullableDoubleXmlAttribute("bearing", positionObject.Bearing);
            return "<Object type='" + strType + "'" + strUid + strRng + strBrg + " alarmstate='" + (int)positionObject.AlarmState + "'/>";
        }
    }
}
