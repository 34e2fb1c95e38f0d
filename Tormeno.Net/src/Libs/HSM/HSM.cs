/*
 * Declares a hierarchical state machine built from frames and scenes. A context tracks the current
 * scene and a stack of scene frames. Frames tick with elapsed time and return a wayout. Each
 * wayout links a site frame to a target frame.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Libs.HSM
{
	public interface iContext
	{
		iScene Scene { get; }
		IEnumerable<StackFrame> ScenesStack { get; }
		void enter(iScene scene, iWayout occasion);
		void leave(iScene scene);
	}

	public interface iFrame : iNamed
	{
		IEnumerable<iWayout> Wayouts { get; }
		iWayout tick(int dt, iContext ctx);
		void onEnter(iContext ctx, iWayout occasion);
		void onLeave(iContext ctx, iWayout wayout);
	}

	public interface iPin : iWayout, iNamed
	{
		iFrame Peg { get; }
	}

	public interface iScene : iFrame, iNamed
	{
		IEnumerable<iFrame> Frames { get; }
	}

	public interface iSceneBuilder
	{
		/// <summary>
		/// origin and def default to false. Transitions and junctions are wired by frame, wayout
		/// and pin names given as strings.
		/// </summary>
		void addFrame(iFrame frame, bool origin = false);
		void addWayout(iPin pin, bool def = false);
		void addTransition(string source_frame, string source_wayout, string target_frame);
		void addJunction(string source_frame, string source_wayout, string pin_name);
	}

	public interface iWayout : iNamed
	{
		iFrame Site { get; set; }
		iFrame Target { get; set; }
	}
}
