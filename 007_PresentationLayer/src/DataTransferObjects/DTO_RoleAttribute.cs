namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A metadata attribute that a role gives its users, and whether it filters their reports by itself.
    /// </summary>
    public class DTO_RoleAttribute
    {
        public int MetaDataId { get; set; }
        public string FieldName { get; set; }
        public bool ImplicitFilter { get; set; }
    }
}
