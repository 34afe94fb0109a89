// Written for the callers in 014 (no file held it): the update wall to show: its content, and
// whether it blocks the application until the update.
namespace Foundation.Common.Rpc.Update
{
    public class UpdateWall
    {
        public string Content { get; set; }

        public bool IsBlocker { get; set; }
    }
}
