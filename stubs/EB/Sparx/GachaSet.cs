// Stand-in for EB Sparx's GachaSet: a group's boxes and prizes as the server describes them.
using System.Collections.Generic;

namespace EB.Sparx
{
	public class GachaSet
	{
		public string Name, Version;
		public List<GachaBox> Boxes = new List<GachaBox>();
		public List<GachaPossiblePrize> PossiblePrizes = new List<GachaPossiblePrize>();
		public List<string> AttractImages = new List<string>();

		public GachaBox GetBox(string name) { return Boxes.Find(b => b.Name == name); }
	}
}
