// Stand-in for EB Sparx's GachaPickResult: what one gacha pick gave and cost.
namespace EB.Sparx
{
	public class GachaPickResult
	{
		public string RewardData, RewardType;
		public int RewardCount, PaymentBalance, SoftCurrentToPay, XpToGive;
	}
}
