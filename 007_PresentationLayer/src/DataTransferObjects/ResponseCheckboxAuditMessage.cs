namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// What the audit says when a form's checkbox field is checked or unchecked.
    /// </summary>
    public class ResponseCheckboxAuditMessage
    {
        public string FieldName { get; set; }
        public string CheckedMessage { get; set; }
        public string UncheckedMessage { get; set; }
    }
}
