using System;
using UnityEngine;

/// <summary>
/// A slot of the save/load list: its number, the campaign saved in it and when. A click selects the slot.
/// </summary>
public class SaveSlotWidget : MonoBehaviour
{
	public UILabel slotLabel;
	public UILabel descriptionLabel;
	public UILabel dateLabel;

	private int slotNo;
	private SaveGameUI owner;

	public void Configure(int slotNo, CampaignData campaign, DateTime timestamp, SaveGameUI owner)
	{
		this.slotNo = slotNo;
		this.owner = owner;
		gameObject.name = "SaveSlot" + slotNo;
		slotLabel.text = slotNo.ToString();
		if (campaign == null)
		{
			descriptionLabel.text = "-";
			dateLabel.text = string.Empty;
		}
		else
		{
			descriptionLabel.text = string.Format("Hub {0}  Tier {1}", campaign.CurrentHub, campaign.HubTier);
			dateLabel.text = timestamp.ToString("yyyy-MM-dd HH:mm");
		}
	}

	void OnClick()
	{
		owner.OnSelectSlot(slotNo);
	}
}
