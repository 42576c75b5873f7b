/*
 * Walks an ordered set of tutorial steps for one remote control type. CurrentStep starts at the
 * first step passed in, and GetNext and GetPrevious move it by matching TutorialStep.Index plus or
 * minus one, not by list position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaNix.UI
{
    public class TutorialStepSet
    {
        /// <summary>
        /// A null steps array leaves both Steps and CurrentStep null. An empty array gives an empty
        /// list with no current step.
        /// </summary>
        public TutorialStepSet(RemoteControlType remoteControl, params TutorialStep[] steps)
        {
            RemoteControl = remoteControl;
            if (steps != null)
            {
                Steps = steps.ToList();

                if (Steps.Count > 0)
                {
                    CurrentStep = Steps[0];
                }
            }
        }

        /// <summary>
        /// Stepping past the end sets CurrentStep to null. For indices 0, 1 and 2, GetNext at 2
        /// returns null, and after that both methods keep returning null. A gap in the indices ends
        /// the walk the same way. With duplicate indices, the earliest step in the list wins.
        /// </summary>
        public TutorialStep GetNext()
        {
            if (CurrentStep == null)
            {
                return null;
            }

            var nextIndex = CurrentStep.Index + 1;
            CurrentStep = Steps.FirstOrDefault(s => s.Index == nextIndex);
            return CurrentStep;
        }

        /// <summary>
        /// Mirrors GetNext. Going before the lowest index, or into a gap, leaves CurrentStep null.
        /// </summary>
        public TutorialStep GetPrevious()
        {
            if (CurrentStep == null)
            {
                return null;
            }

            var previousIndex = CurrentStep.Index - 1;
            CurrentStep = Steps.FirstOrDefault(s => s.Index == previousIndex);
            return CurrentStep;
        }

        public TutorialStep CurrentStep { get; private set; }

        public RemoteControlType RemoteControl { get; }

        public List<TutorialStep> Steps { get; }
    }
}
