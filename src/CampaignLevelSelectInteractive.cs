/*
 * Grid item that stores which campaign level it shows; the factory sets -1 for an empty slot.
 */
using UnityEngine;

public class CampaignLevelSelectInteractive : GridInteractive
{
	public int campaignIndex = 0;
}
