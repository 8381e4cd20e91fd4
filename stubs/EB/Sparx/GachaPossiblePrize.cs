// Stand-in for EB Sparx's GachaPossiblePrize: a prize a box may give.
namespace EB.Sparx
{
	public class GachaPossiblePrize
	{
		public string Data, Type;
	}
}
