// Stand-in for the fingerprint device's API (the maker's TrueAPIAdapter layer), which cannot be
// had here: the values, codes and entry points that TrueAPI uses. See the README.
using System;

namespace TrueAPIAdapter
{
    public enum TA_Choice_Kind
    {
        TA_First,
        TA_Next
    }

    public enum TA_Finger
    {
        TA_Finger_Any
    }

    public enum TA_API_Context_Property
    {
        TA_Prop_AutoInstInhibited,
        TA_Prop_AutoLaunchOnLogon,
        TA_Prop_EnableBubbleAsPIN
    }

    public enum TA_Shortcut_Property
    {
        TA_Shortcut_Prop_Name,
        TA_Shortcut_Prop_StartUri,
        TA_Shortcut_Prop_LoginUri,
        TA_Shortcut_Prop_Kind,
        TA_Shortcut_Prop_Thumb,
        TA_Shortcut_Prop_Hidden,
        TA_Shortcut_Prop_UniqueID,
        TA_Shortcut_Prop_Preloaded,
        TA_Shortcut_Prop_RegionsIncluded,
        TA_Shortcut_Prop_RegionsExcluded,
        TA_Shortcut_Prop_RegionLocked
    }

    public enum TA_Card_Property
    {
        TA_Card_Prop_RefNum,
        TA_Card_Prop_UserName,
        TA_Card_Prop_Password,
        TA_Card_Prop_Resource,
        TA_Card_Prop_DefaultCard
    }

    public enum TA_Macro_Property
    {
        TA_Macro_Prop_Finger,
        TA_Macro_Prop_Action,
        TA_Macro_Prop_LoginHostname,
        TA_Macro_Prop_CardRefNum
    }

    public enum TA_Identity_Property
    {
        TA_Identity_Prop_Name
    }

    public enum TA_Card_Kind
    {
        TA_Card_Last
    }

    public enum TA_Secure_Level
    {
        TA_Secure_Auto,
        TA_Secure_UnlessToken
    }

    public enum TA_Selector_Value
    {
        TA_Selector_Action
    }

    /// <summary>
    /// A result code. Its bool form is true on failure, its string form is the code's name.
    /// </summary>
    public sealed class TA_Error
    {
        public static readonly TA_Error TA_OK = new TA_Error("TA_OK");
        public static readonly TA_Error TA_ERR_NO_MORE_ITEMS = new TA_Error("TA_ERR_NO_MORE_ITEMS");
        public static readonly TA_Error TA_ERR_NOT_FOUND = new TA_Error("TA_ERR_NOT_FOUND");
        public static readonly TA_Error TA_ERR_BAD_PARAM = new TA_Error("TA_ERR_BAD_PARAM");

        private readonly string m_strName;

        private TA_Error(string strName)
        {
            m_strName = strName;
        }

        public static explicit operator bool(TA_Error error)
        {
            return error != TA_OK;
        }

        public static explicit operator string(TA_Error error)
        {
            return error.m_strName;
        }
    }

    public class TA_String
    {
        private readonly string m_strValue;

        public TA_String(string strValue)
        {
            m_strValue = strValue;
        }

        public override string ToString()
        {
            return m_strValue;
        }
    }

    /// <summary>
    /// A property value, held as the first element of m_TA_PropData.
    /// </summary>
    public class TA_Property
    {
        public object[] m_TA_PropData;

        public TA_Property()
        {
            m_TA_PropData = new object[1];
        }

        public TA_Property(Enum property, string value)
        {
            m_TA_PropData = new object[] { value };
        }

        public static explicit operator TA_Property(uint value)
        {
            TA_Property property = new TA_Property();
            property.m_TA_PropData[0] = value;
            return property;
        }

        public static explicit operator TA_Property(long value)
        {
            TA_Property property = new TA_Property();
            property.m_TA_PropData[0] = value;
            return property;
        }

        public static implicit operator string(TA_Property property)
        {
            return (property == null) ? null : Convert.ToString(property.m_TA_PropData[0]);
        }

        public static implicit operator uint(TA_Property property)
        {
            return Convert.ToUInt32(property.m_TA_PropData[0]);
        }
    }

    public static class TA_TrueAPI
    {
        public const string _TA_CERTIFICATE_DEFAULT = "TA_CERTIFICATE_DEFAULT";

        /// <summary>
        /// Opens a context on the store of this process.
        /// </summary>
        public static TA_Error TA_Init(string certificate, string appName, ref TA_Context context)
        {
            context = new TA_Context();
            return TA_Error.TA_OK;
        }

        /// <summary>
        /// The device's authentication prompt is not rebuilt. With no one to ask, a request is
        /// accepted when size gives its length in bytes, two a char.
        /// </summary>
        public static TA_Error TA_Execute(TA_Selector_Value selector, TA_String request, ref uint size)
        {
            return (size == (uint)request.ToString().Length * 2) ? TA_Error.TA_OK : TA_Error.TA_ERR_BAD_PARAM;
        }
    }

    /// <summary>
    /// The maker's registration service is not rebuilt: every registration is taken.
    /// </summary>
    public static class BioLayConvert
    {
        public static int SubmitRegistration()
        {
            return 0;
        }
    }
}
