using EB.Sparx;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class DailyOffersDB : MonoBehaviour {

	/// <summary>
	/// Daily offer meta data, in load order
	/// </summary>
	private static List<DailyOffer.MetaData> _metaData = new List<DailyOffer.MetaData>();

	/// <summary>
	/// Load the daily offer list
	/// </summary>
	public static void LoadMetaData()
	{
		// _metaData is never cleared, so each call appends the file's entries again. If
		// deserialization fails, nothing is added.
		List<DailyOffer.MetaData> metaDataList = null;

		TextAsset asset = EB.Assets.Load<TextAsset>("dailyoffersdb");
		object parsed = EB.JSON.Parse(asset.text);
		if (EB.Serialization.Deserialize<List<DailyOffer.MetaData>>(parsed, ref metaDataList))
		{
			foreach (DailyOffer.MetaData metaData in metaDataList)
			{
				_metaData.Add(metaData);
			}
		}
		EB.Assets.Unload(asset);

		Debug.Log("Loaded " + _metaData.Count + " daily offer items");
	}

	/// <summary>
	/// Get all of the data
	/// </summary>
	/// <returns></returns>
	public static List<DailyOffer.MetaData> GetAllMetaData()
	{
		// This returns the live list, not a copy, so caller changes are seen by everyone.
		return _metaData;
	}

	/// <summary>
	/// Get meta data given an index
	/// </summary>
	/// <param name="index"></param>
	public static DailyOffer.MetaData GetItemAt(int index)
	{
		// An index out of range gives null rather than throwing.
		if ((index >= 0) && (index < _metaData.Count))
		{
			return _metaData[index];
		}
		return null;
	}
}
