/*
 * Holds the recorded events for one round in order. Add appends to the list, and Events exposes
 * the live list itself.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ReplayRound {

    private List<ReplayEventBase> events;

    public ReplayRound() {
        events = new List<ReplayEventBase>();
    }

    public List<ReplayEventBase> Events
    {
        get { return events; }
    }

    public void Add(ReplayEventBase ev) {
        events.Add(ev);
    }

}
