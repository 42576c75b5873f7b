/*
 * Static WPF helpers that check for open windows, spread a list's items at random across several
 * collections, pull a window back inside a screen's working area, and walk the visual tree down to
 * descendants or up to ancestors. Both AllocateRandomBy overloads call Shuffle on a copy of the
 * source, give each next item to the target that currently holds the fewest, and then empty the
 * source. The two TestAllocation methods run the ObservableCollection overload and format its
 * results as text. The child finders all build on the recursive generic FindVisualChildren, while
 * the parent finders climb with VisualTreeHelper.GetParent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RalvaNix.Core;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaNix.UI;

public static class CommonExtensions
{
    public static bool IsWindowOpen<T>(string name = "") where T : Window
    {
        // With a null or empty name any open window of type T counts; otherwise a window's Name
        // must equal name exactly, which is an ordinal, case-sensitive comparison.
        return string.IsNullOrEmpty(name) ? System.Windows.Application.Current.Windows.OfType<T>().Any() : System.Windows.Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
    }

    /// <summary>
    /// Items are collected in per-target lists and handed to each target in a single AddRange call
    /// at the end.
    /// </summary>
    public static void AllocateRandomBy<T>(this IList<T> source, IList<WpfObservableRangeCollection<T>> targets)
    {
        if (source == null || source.Count == 0 || targets == null || targets.Count == 0) return;

        // Nulls are dropped from a local list, as in the overload below, so each copy keeps the
        // index of its target. The copies start with each target's current items, so the balancing
        // counts what the targets already hold.
        targets = targets.Where(t => t != null).ToList();
        var targetsCollections = targets.Select(t => t.ToList()).ToList();
        var newTargetsCollections = new List<List<T>>();

        for (var i = 0; i < targets.Count; i++)
        {
            newTargetsCollections.Add(new List<T>());
        }

        if (targetsCollections.Count == 0) return;

        var sourceList = source.ToList();
        sourceList.Shuffle();
        while (sourceList.Count != 0)
        {
            var item = sourceList.FirstOrDefault();
            // Ties go to the lowest index. For example, with current counts 2,0,0 and three items,
            // the picks are target 1, target 2, then target 1 again, so target 1 gains two items
            // and target 2 gains one.
            var minItemsCount = targetsCollections.Min(t => t.Count);
            var targetCollection = targetsCollections.First(t => t.Count == minItemsCount);
            // List does not override Equals, so IndexOf matches the exact instance returned by
            // First.
            var targetCollectionIndex = targetsCollections.IndexOf(targetCollection);
            targetCollection.Add(item);
            newTargetsCollections[targetCollectionIndex].Add(item);
            // Remove takes out the first equal element, which is the item just read from index 0,
            // so a duplicate value in the source is still placed once per occurrence.
            sourceList.Remove(item);
        }
        
        // ReSharper disable once ForCanBeConvertedToForeach
        for (var i = 0; i < targets.Count; i++)
        {
            targets[i].AddRange(newTargetsCollections[i]);
        }

        // The caller's list is emptied once every item has been placed.
        source.Clear();
    }

    /// <summary>
    /// Items are added straight to the targets, so each Add raises its own change notification and
    /// the counts update as the loop runs.
    /// </summary>
    public static void AllocateRandomBy<T>(this IList<T> source, IList<ObservableCollection<T>> targets)
    {
        if (source == null || source.Count == 0 || targets == null || targets.Count == 0) return;

        targets = targets.Where(t => t != null).ToList();

        if (targets.Count == 0) return;

        var sourceList = source.ToList();
        sourceList.Shuffle();
        while (sourceList.Count != 0)
        {
            var item = sourceList.FirstOrDefault();
            var minItemsCount = targets.Min(t => t.Count);
            var targetCollection = targets.First(t => t.Count == minItemsCount);
            targetCollection.Add(item);
            sourceList.Remove(item);
        }

        source.Clear();
    }

    public static string TestAllocation2()
    {
        var source = new List<int>() { 1, 2, 3, 4, 5, 6, 7 };
        var targets = new List<ObservableCollection<int>>() { new(), new(), new() };
        // The source text is captured before the call because the call clears the source. With
        // seven items and three empty targets, the counts come out as 3, 2, 2.
        var result = string.Join(" ", source);

        source.AllocateRandomBy(targets);
        return result + " || " + string.Join(" || ", targets.Select(t => string.Join(" ", t)));
    }

    public static string TestAllocation()
    {
        var sources = new List<IList<int>>();
        var targets = new List<IList<ObservableCollection<int>>>();
        var result = "";
        // This runs 100 rounds, each with a random source length and a random number of empty
        // targets from RandomProvider.GetInt.
        for (var i = 0; i < 100; i++)
        {
            var source = new List<int>();
            var sourceCount = RandomProvider.GetInt(1, 20);
            source.AddRange(Enumerable.Range(1, sourceCount));
            sources.Add(source);

            var target = new List<ObservableCollection<int>>();
            var targetCount = RandomProvider.GetInt(1, 5);
            
            for (var j = 0; j < targetCount; j++)
            {
                target.Add(new ObservableCollection<int>());
            }

            targets.Add(target);

            result += Environment.NewLine + Environment.NewLine + string.Join(", ", source);

            source.AllocateRandomBy(target);
            result += Environment.NewLine + string.Join(" | ", target.Select(t => string.Join(", ", t)));
        }

        return result;
    }

    public static void RemoveRange<T>(this IList<T> list, IList<T> itemsToRemove)
    {
        foreach (var i in itemsToRemove)
        {
            // Each entry removes one matching item, so repeated entries remove repeated matches.
            list.Remove(i);
        }
    }

    public static void EnsureVisible(this Window window)
    {
        
        try
        {
            //virtual desktop hack
            var screenRectangle = new Rectangle((int)window.Left, (int) window.Top, (int)window.Width, (int)window.Height);
            // The working area is that of the screen containing the window's current bounds.
            var rectangle = Screen.GetWorkingArea(screenRectangle);
            
            // This pulls the right edge inside. For example, with an area of Left 0 and Width 1920
            // and a window at Left 1800 with Width 300, Min(0, 1920 - 2100) is -180, so Left
            // becomes 1620.
            window.Left += Math.Min(0, rectangle.Left + rectangle.Width - (window.Left + window.Width));
            // This runs after the right-edge step, so a window wider than the area ends up aligned
            // to the left edge. A Left of -80 gives Min(0, -80) = -80, and subtracting it sets
            // Left to 0.
            window.Left -= Math.Min(0, window.Left - rectangle.Left);
            
            window.Top += Math.Min(0, rectangle.Top + rectangle.Height - (window.Top + window.Height));
            window.Top -= Math.Min(0, window.Top - rectangle.Top);
        }
        catch (Exception e)
        {
            // On failure the error is logged and the window keeps whatever position the earlier
            // steps gave it.
            DebugLog.Write(e.ToString());
        }
    }

    /// <summary>
    /// The walk is lazy and depth-first, yielding each child before its descendants, and it keeps
    /// descending below a match, so nested matches are returned too.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
    {
        if (depObj != null)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                foreach (var childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }
    }

    public static T FindVisualChild<T>(this FrameworkElement frameworkElement, string name) where T : FrameworkElement
    {
        return frameworkElement?.FindVisualChildren<T>().FirstOrDefault(c => c?.Name == name);
    }

    public static IEnumerable<FrameworkElement> FindVisualChildren(this FrameworkElement frameworkElement, string name)
    {
        // If frameworkElement is null, the result is null rather than an empty sequence.
        return frameworkElement?.FindVisualChildren<FrameworkElement>().Where(c => c?.Name == name);
    }

    public static T FindVisualChild<T>(this FrameworkElement frameworkElement) where T : FrameworkElement
    {
        return frameworkElement?.FindVisualChildren<T>().FirstOrDefault();
    }

    /// <summary>
    /// The climb starts at the direct parent. When exactMatch is false, a case-sensitive Contains
    /// on Name is used instead of equality.
    /// </summary>
    public static T FindParent<T>(this DependencyObject child, string parentName, bool exactMatch = true) where T : DependencyObject
    {
        if (child == null) return null;
        //get parent item
        T parent = null;
        var parentObject = VisualTreeHelper.GetParent(child);

        do
        {
            // The search ends with null at the first ancestor that is not a FrameworkElement,
            // including a null parent, so a match above such an ancestor is not found.
            if (!(parentObject is FrameworkElement parentElement)) return null;
            //check if the parent matches the type we're looking for
            if ((exactMatch ? parentElement.Name == parentName : parentElement.Name.Contains(parentName)) && parentObject is T typedParent)
            {
                parent = typedParent;
                break;
            }
            
            parentObject = VisualTreeHelper.GetParent(parentObject);
        } while (parentObject != null);

        return parent;
    }
    
    /// <summary>
    /// This climbs the same way as the named overload but tests only the type.
    /// </summary>
    public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
    {
        if (child == null) return null;
        //get parent item
        T parent = null;
        var parentObject = VisualTreeHelper.GetParent(child);

        do
        {
            if (!(parentObject is FrameworkElement parentElement)) return null;
            //check if the parent matches the type we're looking for
            if (parentObject is T typedParent)
            {
                parent = typedParent;
                break;
            }
            
            parentObject = VisualTreeHelper.GetParent(parentObject);
        } while (parentObject != null);

        return parent;
    }
    
    /// <summary>
    /// Unlike FindParent, ancestors that are not FrameworkElements are skipped instead of ending
    /// the search, and null is returned only after the root has been passed.
    /// </summary>
    public static T FindFirstParent<T>(this DependencyObject child) where T : DependencyObject
    {
        if (child == null) return null;
        //get parent item
        T parent = null;
        var parentObject = VisualTreeHelper.GetParent(child);

        while (parentObject != null) {
            //check if the parent matches the type we're looking for
            if (parentObject is FrameworkElement && parentObject is T typedParent)
            {
                parent = typedParent;
                break;
            }
            
            parentObject = VisualTreeHelper.GetParent(parentObject);
        }

        return parent;
    }
}
