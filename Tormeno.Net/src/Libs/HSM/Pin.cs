/*
 * A named pin whose Peg is a frame bound to it. Peg has no wayouts, does nothing on enter or
 * leave, and its tick always returns the pin itself as the wayout. Scene uses this to route a
 * frame's exit onto a scene-level pin through that pin's Peg.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Libs.HSM
{
    public class Pin : iPin
    {
        public class Frame : iFrame
        {
            public Frame(Pin pin)
            {
                Pin = pin;
            }
            public Pin Pin { get; private set; }
            public string Name
            {
                get
                {
                    return Pin.Name;
                }
            }
            public IEnumerable<iWayout> Wayouts
            {
                get
                {
                    yield break;
                }
            }
            public iWayout tick(int dt , iContext ctx)
            {
                return Pin;
            }
            public void onEnter(iContext ctx, iWayout occasion)
            {
            }
            public void onLeave(iContext ctx, iWayout wayout)
            {
            }
        }

        public Pin(string name, iFrame site = null, iFrame target = null)
        {
            Site = site;
            Name = name;
            Target = target;
            // Each pin creates its Peg once, and the Peg keeps a back reference, so Peg.Name
            // always follows Pin.Name.
            Peg = new Frame(this);
        }
        public string Name { get; }
        public iFrame Site { get; set; }
        public iFrame Target { get; set; }
        public iFrame Peg { get; }
    }
}
