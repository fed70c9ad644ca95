/*
 * A plain record of settable properties with no logic and no change notification.
 */
namespace JalveMex.Model
{
    public class AuthorizeInfo
    {
        public string CreateTime { get; set; }
        public string Mac { get; set; }
        public string Code { get; set; }
        public int Mode { get; set; }
    }
}
