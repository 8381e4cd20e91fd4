// Stand-in for EB's Sequence.Component: a sequence waiting for one event type; Activate runs the enabled ones of that type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sequence
{
	public class Component : MonoBehaviour
	{
		// Name of the SequenceEvent_ type this sequence answers.
		public string eventType;

		static readonly List<Component> _enabled = new List<Component>();

		void OnEnable()
		{
			_enabled.Add(this);
		}

		void OnDisable()
		{
			_enabled.Remove(this);
		}

		// Runs each enabled sequence registered for eventType: its GameObject gets "OnSequence" with the event's info.
		public static void Activate(GameObject source, object info, Type eventType)
		{
			foreach (Component c in _enabled.ToArray())
			{
				if (c.eventType == eventType.Name) c.gameObject.SendMessage("OnSequence", info, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
