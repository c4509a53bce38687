/*
 * Shared base: each reply type here adds its own result list beside these fields.
 */
namespace Raldatro.CardManager.RemoteService.NorraTro.Data
{
    public abstract class Result
    {
        public string status { get; set; }
        public string message { get; set; }
    }
}
