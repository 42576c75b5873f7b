/*
 * Checks how radio-frequency targets are split into poll groups, how a target state packs into
 * bytes and how replies update a target and raise shots. Each test builds targets through one
 * helper and talks to the real core types, with no fakes. The reply tests count events from
 * handlers that may run on another thread, so they wait before asserting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalvaNix.Core;
using Xunit;

namespace RalvaNix.Tests
{
    /// <summary>
    /// Grouping of targets into poll requests, packing of target state and parsing of replies
    /// </summary>
    public class TargetProtocolTests
    {
        static IRadioFrequencyTarget Target(int channel, int number) => new RadioFrequencyTarget(new TargetDeviceId(channel, number), false);

        [Fact]
        public void TargetsAreGroupedByTensWithEmptySlotsFilled()
        {
            // Channel 2 targets 11, 13, 50 and 51 fall into groups 1 and 4, which are the tens of
            // their numbers; both groups span all ten slots.
            var groups = RadioFrequencyTargetGroup.CreateGroupsFromTargets(new List<IRadioFrequencyTarget>
            {
                Target(2, 13), Target(2, 11), Target(2, 50), Target(2, 51)
            });

            Assert.Equal(new[] { 1, 4 }, groups.Select(g => g.GroupIndex));
            Assert.All(groups, g => Assert.Equal(2, g.ChannelNumber));
            Assert.All(groups, g => Assert.Equal(Enumerable.Range(0, 10), g.Targets.Select(t => t.TargetIndexInGroup)));
            // Group 1 lists 11 before 13 although 13 was passed first, so slot order follows the
            // number and not the input order.
            Assert.Equal(new[] { 11, 13 }, groups[0].Targets.Where(t => !t.IsEmpty).Select(t => t.TargetDeviceId.TargetNumber));

            // Targets 30 down to 21 still get slot indices 0 to 9 in ascending order.
            var fullGroup = new RadioFrequencyTargetGroup(Enumerable.Range(21, 10).Reverse().Select(n => Target(2, n)).ToList());
            Assert.Equal(Enumerable.Range(0, 10), fullGroup.Targets.Select(t => t.TargetIndexInGroup));
        }

        [Fact]
        public void MixedChannelsOrGroupsMakeNoRequest()
        {
            // A list that mixes channels gives null instead of groups, and so does an empty list.
            Assert.Null(RadioFrequencyTargetGroup.CreateGroupsFromTargets(new List<IRadioFrequencyTarget> { Target(1, 1), Target(2, 2) }));
            Assert.Null(RadioFrequencyTargetGroup.CreateGroupsFromTargets(new List<IRadioFrequencyTarget>()));
            // Targets 1 and 11 sit in different tens, so a group built from both is not valid.
            Assert.False(new RadioFrequencyTargetGroup(new List<IRadioFrequencyTarget> { Target(1, 1), Target(1, 11) }).IsValid);
        }

        [Fact]
        public void StatePacksIntoThreeBytes()
        {
            var state = new TargetState { ShotID = 3, BacklightMode = BlinkModeEnum.SlowFlash, OutputLine1 = true, SoundActive = true };
            state.BacklightColor.FromTeam(TeamEnum.Yellow, BackLightBrightnessEnum.Medium);
            state.SegmentIndicator.Update(SegmentIndicatorModeEnum.Countdown, 4);
            var buffer = new byte[4];

            // Packing at offset 1 leaves byte 0 untouched, so the state takes exactly bytes 1 to
            // 3.
            state.Pack(buffer, 1);

            // The third-byte expression evaluates to 0x40 + 0x20 + 0x08 = 0x68.
            Assert.Equal(new byte[] { 0, 0x72, 0x40 | (2 << 4) | (2 << 2), 105 }, buffer);
        }

        [Fact]
        public void ReplyIsParsedAndANewShotIdRaisesOneShot()
        {
            var target = Target(1, 7);
            var shots = new List<(TeamEnum team, int id)>();
            // The handler may run on another thread, so the list is locked on each add.
            target.ShotReceived += (t, team, id) => { lock (shots) shots.Add((team, id)); };

            // The reply starts at offset 1, and its third byte, 80, becomes the battery charge.
            Assert.True(target.HandleResponse(new byte[] { 0x9, 0x40 | 0x20 | (1 << 2) | 2, 5, 80 }, 1, 10, false));
            Assert.Equal(80, target.BatteryCharge);
            Assert.True(target.HandleResponse(new byte[] { 0x40 | (2 << 2) | 3, 9, 80 }, 0, 10, false));
            // The identical reply is sent twice, and the expected list below holds a single shot.
            Assert.True(target.HandleResponse(new byte[] { 0x40 | (2 << 2) | 3, 9, 80 }, 0, 10, false));
            Assert.True(target.HandleResponse(new byte[] { 0x00, 0, 0 }, 0, 10, false));
            // Shots arrive asynchronously: the wait lets the first one land, and the short sleep
            // catches any extra event.
            SpinWait.SpinUntil(() => shots.Count > 0, 2000);
            Thread.Sleep(100);

            Assert.Equal(new[] { (TeamEnum.Green, 9) }, shots);
        }

        [Fact]
        public void InvalidReplyLeavesTheTargetUnseenAndShotsOfTheFirstRoundAreIgnored()
        {
            var target = Target(1, 7);
            var shots = 0;
            target.ShotReceived += (t, team, id) => Interlocked.Increment(ref shots);

            // A first byte of 0x3F makes the reply rejected, and the target stays invalid.
            Assert.False(target.HandleResponse(new byte[] { 0x3F, 1, 1 }, 0, 10, false));
            Assert.False(target.IsValid);
            // With the last argument true, these replies must raise no shot.
            target.HandleResponse(new byte[] { 0x40, 1, 1 }, 0, 10, true);
            target.HandleResponse(new byte[] { 0x40 | (1 << 2), 1, 1 }, 0, 10, true);
            Thread.Sleep(100);

            Assert.Equal(0, shots);
        }
    }
}
