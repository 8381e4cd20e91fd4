// The events passed to EB.Sequence.Component.Activate: a sequence waits for one of them by its type.

public class SequenceEvent_CampaignStartedEvent
{
}

public class SequenceEvent_CrateDestroyed
{
}

public class SequenceEvent_DamageTaken
{
}

public class SequenceEvent_GameEvent
{
}

public class SequenceEvent_OnButtonClick
{
}

public class SequenceEvent_OnButtonPressed
{
}

public class SequenceEvent_OnLootinatorComplete
{
}

public class SequenceEvent_OnPurchaseComplete
{
}

public class SequenceEvent_OnScreenClosed
{
}

public class SequenceEvent_OnScreenOpened
{
}

public class SequenceEvent_OnScreenStarted
{
}

public class SequenceEvent_OnTutorialDialogClosed
{
}

public class SequenceEvent_PlayerDied
{
}

/// <summary>
/// A separate type from SequenceEvent_PlayerDied, so a sequence waiting for one is not woken by the
/// other.
/// </summary>
public class SequenceEvent_PlayerDiedTutorial
{
}

public class SequenceEvent_PlayerFired
{
}

/// <summary>
/// Kept distinct from SequenceEvent_PlayerFired for the same reason: matching is by exact type.
/// </summary>
public class SequenceEvent_PlayerFiredNoEndTurn
{
}

public class SequenceEvent_PlayerScored
{
}

public class SequenceEvent_SuddenDeathGameEnd
{
}

/// <summary>
/// Has no fields of its own; the data for an upgrade event travels in its nested PartEventInfo.
/// </summary>
public class SequenceEvent_OnUpgradeComplete
{
	// The upgraded part: its category and tier.
	public class PartEventInfo
	{
		public int category;
		public int tier;

		/// <summary>
		/// Stores both values as given, with no range check.
		/// </summary>
		public PartEventInfo(int category, int tier)
		{
			this.category = category;
			this.tier = tier;
		}
	}
}
