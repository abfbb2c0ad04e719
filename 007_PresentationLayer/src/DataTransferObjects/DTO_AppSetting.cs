using ValtaTo.Utilities;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An application setting (a row of AppSettings). Callers read its value as text, a number or a flag
    /// ("Yes"/"No", "true"/"false", 1/0) by casting it.
    /// </summary>
    public class DTO_AppSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }

        public static implicit operator string(DTO_AppSetting setting) => setting?.Value;

        public static explicit operator bool(DTO_AppSetting setting) => Helper.ConvertToBool(setting?.Value);

        public static explicit operator int(DTO_AppSetting setting) => Helper.ConvertToInt32(setting?.Value);

        // a setting compares with a flag as its value reads (Yes/No, true/false, 1/0)
        public static bool operator ==(DTO_AppSetting setting, bool flag) => (bool)setting == flag;
        public static bool operator !=(DTO_AppSetting setting, bool flag) => (bool)setting != flag;
        public override string ToString() => Value;
        public override bool Equals(object obj) => ReferenceEquals(this, obj);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }
}
