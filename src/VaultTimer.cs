using System.Collections;
using EB.Sparx;
using UnityEngine;

// The free vault bundle: one free spin each Tuning.Vault_TimerIntervalSeconds.
public class VaultTimer : MonoBehaviour, ISaveLoadInterface
{
	public static VaultTimer Instance { get; private set; }

	int _grantAt;

	void Awake()
	{
		Instance = this;
		Hub.Instance.SaveLoadManager.Register(this);
	}

	// Seconds until the next free bundle; 0 once it is there.
	public int GrantTimeLeft
	{
		get { return Mathf.Max(0, _grantAt - EB.Time.Now); }
	}

	public bool FreeBundleAvailable
	{
		get { return GrantTimeLeft == 0; }
	}

	// The free bundle was taken: the next one comes after a full interval.
	public void ResetVaultTimer()
	{
		_grantAt = EB.Time.Now + Tuning.Instance.Vault_TimerIntervalSeconds;
		Hub.Instance.SaveLoadManager.Save(this);
	}

	public string Key
	{
		get { return "vault"; }
	}

	public bool PostLoadSaveRequired
	{
		get { return false; }
	}

	public IEnumerator Save(Id userId, Hashtable data)
	{
		data["grantAt"] = _grantAt;
		yield break;
	}

	public IEnumerator Load(Id userId, Hashtable data)
	{
		_grantAt = EB.Dot.Integer("grantAt", data, 0);
		yield break;
	}

	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}
}
