// 替身（stand-in）：宿主的卡片数据。
namespace Raldatro.CardManager.RemoteService.Data
{
    public class CardData
    {
        public string SimId { get; set; }
        public string IccId { get; set; }
        public string State { get; set; }
        public bool RunState { get; set; }
        public bool Activating { get; set; }
        public decimal Balance { get; set; }
        public decimal Traffic { get; set; }
    }
}
