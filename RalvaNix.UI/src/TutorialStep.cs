/*
 * Pairs a step index with a control type and creates that control the first time it is asked for,
 * then hands back the same instance.
 */
using System;
using System.Windows.Controls;

namespace RalvaNix.UI
{
    public class TutorialStep
    {
        private Control _cachedControl;

        public TutorialStep(int index, Type controlType)
        {
            Index = index;
            ControlType = controlType;
        }

        public int Index { get; }

        public Type ControlType { get; }

        /// <summary>
        /// If ControlType does not yield a Control, the `as` cast leaves the cache null. Every
        /// later call then creates an instance again and returns null.
        /// </summary>
        public Control CreateOrGetControl()
        {
            if (_cachedControl == null)
            {
                _cachedControl = Activator.CreateInstance(ControlType) as Control;
            }

            return _cachedControl;
        }
    }
}
