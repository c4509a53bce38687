/*
 * Internal contract that exposes only a read-only integer Length.
 */
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    interface ILength
    {
        int Length { get; }
    }
}
