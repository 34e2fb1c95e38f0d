/*
 * Builds named conditions for filtering multicast events: each method wraps a lambda that tests
 * one event field against the captured argument, together with a text label, in a Test, and all()
 * returns a True condition.
 */
using System;
using Tormeno.Net.Gears.Filter;

namespace Tormeno.Net
{
    public static class MulticastFIlterFactory
    {
        public static iCondition<MulticastEventListener.Event> echo(int echo_id)
        {
            return new Test<MulticastEventListener.Event>(e => e.EchoID == echo_id, "Echo==" + echo_id); 
        }
        public static iCondition<MulticastEventListener.Event> broadcast()
        {
            return new Test<MulticastEventListener.Event>(e => e.Broadcast, "Broadcast==true"); 
        }
        public static iCondition<MulticastEventListener.Event> vid(int id)
        {
            return new Test<MulticastEventListener.Event>(e => e.VID == id, "VID==" + id); 
        }
        public static iCondition<MulticastEventListener.Event> eventName(string name)
        {
            // Compares the description's name by ordinary string equality, so the match is
            // case-sensitive.
            return new Test<MulticastEventListener.Event>(e => e.Description.Name == name, "Event.Name=='" + name); 
        }
        public static iCondition<MulticastEventListener.Event> eventID(int id)
        {
            return new Test<MulticastEventListener.Event>(e => e.Description.ID == id, "Event.ID==" + id); 
        }
        public static iCondition<MulticastEventListener.Event> interfaceID(int id)
        {
            // Tests the ID of the description's parent rather than an ID on the event itself.
            return new Test<MulticastEventListener.Event>(e => e.Description.Parent.ID == id, "InterfaceID==" + id); 
        }
        public static iCondition<MulticastEventListener.Event> interfaceName(string name)
        {
            return new Test<MulticastEventListener.Event>(e => e.Description.Parent.Name == name, "Interface.Name==" + name); 
        }
        public static iCondition<MulticastEventListener.Event> args(Func<Desc.Instance, bool> predicate)
        {
            // Args is cast to Desc.Instance each time the condition runs, so an event carrying
            // other Args fails at evaluation rather than here.
            return new Test<MulticastEventListener.Event>(e => predicate.Invoke((Desc.Instance)e.Args), "f(args)"); 
        }
        public static iCondition<MulticastEventListener.Event> custom(Func<MulticastEventListener.Event, bool> predicate)
        {
            // The label is always "f(Event)", so different custom conditions share one label.
            return new Test<MulticastEventListener.Event>(predicate, "f(Event)"); 
        }
        public static iCondition<MulticastEventListener.Event> all()
        {
            return new True<MulticastEventListener.Event>(); 
        }
    }
}
