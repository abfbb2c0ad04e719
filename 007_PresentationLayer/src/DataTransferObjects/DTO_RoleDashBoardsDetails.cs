namespace ValtaTo.DataTransferObjects
{
    public class DTO_RoleDashBoardsDetails
    {
        public string DashBoards { get; set; }
    }
}
