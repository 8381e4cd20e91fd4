// Stand-in for EB Sparx's GachaBox: one box of a gacha set, with its prices and look.
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
	public class GachaBox
	{
		public class Price
		{
			public int Cost;
		}

		public string Name, Token, DisplayName, BannerText;
		public int Index, MinLevel;
		public float Multiplier;
		public bool HasBanner;
		public Color Tint, BannerColor;
		public Price Tokens = new Price(), SoftCurrency = new Price(), HardCurrency = new Price();
		public List<GachaPossiblePrize> PossiblePrizes = new List<GachaPossiblePrize>();

		public string LocalizedDisplayName(Language lang) { return DisplayName; }
		public string LocalizedBannerText(Language lang) { return BannerText; }
	}
}
