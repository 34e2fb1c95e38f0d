/*
 * Pairs a target with what happened to it, such as Begin, Update or End, for publishing to
 * subscribers.
 */
using System;

namespace ElbeBex.Rdf
{
    public class RdfTargetAction
    {
        public RdfTargetAction(RdfTargetActionEnum action, RdfTarget target)
        {
            Action = action;
            Target = target;
        }

        public RdfTargetActionEnum Action { get; private set; }

        public RdfTarget Target { get; private set; }
    }
}
