/*
 * Builds and holds one scene. Frames and pins are registered under unique names, then
 * addTransition and addJunction wire a frame's named wayout to a target frame or to a pin's Peg.
 * The pins form the scene's own Wayouts, and the scene becomes their Site. Entering and leaving
 * are passed on to the iContext, and tick always returns null.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Libs.HSM
{
    public class Scene : iScene, iSceneBuilder
    {
        public IEnumerable<iWayout> Wayouts
        {
            get
            {
                return pins.Values;
            }
        }
        public IEnumerable<iFrame> Frames
        {
            get
            {
                return frames.Values;
            }
        }
        public iFrame OriginFrame { get; set; }
        public iWayout DefaultWayout { get; set; }
        public string Name { get; set; }

        public void addFrame(iFrame frame, bool origin = false)
        {
            if(frame == null)
            {
                throw new ArgumentNullException("frame");
            }
            // A duplicate frame name makes Dictionary.Add throw ArgumentException, and a later
            // origin frame replaces an earlier one.
            frames.Add(frame.Name, frame);
            if(origin)
            {
                OriginFrame = frame;
            }
        }
        public void addWayout(iPin pin, bool def = false)
        {
            if (pin == null)
            {
                throw new ArgumentNullException("pin");
            }
            pin.Site = this;
            pins.Add(pin.Name, pin);
            if (def)
            {
                DefaultWayout = pin;
            }
        }
        /// <summary>
        /// The frame and wayout names must both resolve; otherwise a null lookup result is
        /// dereferenced and a NullReferenceException follows.
        /// </summary>
        public void addTransition(string source_frame, string source_wayout, string target_frame)
        {
            var sw = getFrame(source_frame).getWayout(source_wayout);
            var tf = getFrame(target_frame);
            sw.Target = tf;
        }
        public void addJunction(string source_frame, string source_wayout, string pin_name)
        {
            var sw = getFrame(source_frame).getWayout(source_wayout);
            var tp = getWayout(pin_name);
            // Targeting the Peg makes control land on a frame whose tick returns this pin, so it
            // leaves through the scene's exit.
            sw.Target = tp.Peg;
        }

        public iFrame getFrame(string name)
        {
            iFrame res;
            if(frames.TryGetValue(name , out res))
            {
                return res;
            }
            return null;
        }
        public iPin getWayout(string name)
        {
            iPin res;
            if (pins.TryGetValue(name, out res))
            {
                return res;
            }
            return null;
        }

        public iWayout tick(int dt, iContext ctx)
        {
            return null; // never leave a `Scene` in regular way
        }
        public void onEnter(iContext ctx, iWayout occasion)
        {
            ctx.enter(this, occasion);
        }
        public void onLeave(iContext ctx, iWayout target_wayout)
        {
            ctx.leave(this);
        }

        private Dictionary<string, iFrame> frames  = new Dictionary<string, iFrame>(0x10);
        private Dictionary<string, iPin>   pins    = new Dictionary<string, iPin>(8);
    }
}
