/*
 * Runs xUnit checks across the trend-line library: segment extension flags, cloning, the default
 * line layout of each drawing tool, and the maps between stored type ids and model classes. It
 * also covers data-contract round trips and the view model that turns stored line records into
 * models and back. The fixed UTC instant T0 and the Line helper build the records the view-model
 * test feeds in. Hex-colour and millisecond-timestamp helpers are checked last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using SelreVel.TrendLines.DataModels;
using SelreVel.TrendLines.Models;
using SelreVel.TrendLines.ViewModels;
using SelreVel.Utilities;
using SelreVel.Windows.Media;
using Xunit;

namespace Aspen.Tests
{
    public class TrendLinesTests
    {
        /// <summary>
        /// UTC and whole minutes, so the timestamp test can compare against an exact millisecond
        /// count and get back an equal DateTime.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2024, 3, 1, 14, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// Builds one stored line record that starts at T0 and ends one hour later. Index 0 of
        /// Price and Time is the start point and index 1 is the end point; value sets the record's
        /// level, as the blue range line's 100 shows.
        /// </summary>
        static TrendLineData Line(int type, double p0, double p1, string color, double value = 0)
        {
            var l = new TrendLineData { Type = type, Color = color, Width = 2, Label = "L", Value = value, Visible = true };
            l.Price[0] = p0; l.Price[1] = p1;
            l.Time[0] = T0.ToTimestamp(); l.Time[1] = T0.AddHours(1).ToTimestamp();
            // Only the end flag is set, so the converted segment reports EndPoints.End and the
            // record comes back with Ext {0, 1}.
            l.Ext[1] = 1;
            return l;
        }

        [Fact]
        public void SegmentExtensionFlagsFollowExtendTruncateAndToggle()
        {
            var seg = new TrendLineSegment();
            seg.Extend(EndPoints.Start);
            Assert.True(seg.IsExtendedStartPoint);
            Assert.False(seg.IsExtendedEndPoint);
            seg.ToggleExtend(EndPoints.Both);   // partly on counts as on: turns both off
            Assert.Equal(EndPoints.None, seg.ExtendedPoints);
            // From None, toggling End turns on End alone; setting the start flag afterwards
            // combines with it into Both.
            seg.ToggleExtend(EndPoints.End);
            seg.IsExtendedStartPoint = true;
            Assert.Equal(EndPoints.Both, seg.ExtendedPoints);
            // Truncate clears only the named end and leaves End on.
            seg.Truncate(EndPoints.Start);
            Assert.Equal(EndPoints.End, seg.ExtendedPoints);
        }

        [Fact]
        public void LineCloneOwnsItsAnchorPointsAndObjectExtendsEverySegment()
        {
            var line = new TrendLine();
            line.StartPoint.Price = 10;
            line.EndPoint.Time = T0;
            // Changing the clone's start price must leave the original at 10, so the clone owns
            // its anchor points and segment list while copied values such as the end time carry
            // over.
            var clone = (TrendLine)line.Clone();
            clone.StartPoint.Price = 20;
            Assert.Equal(10, line.StartPoint.Price);
            Assert.Equal(T0, clone.EndPoint.Time);
            Assert.NotSame(line.Segments, clone.Segments);

            var fork = new Pitchfork();
            // Extending the object extends every segment. EndLine reports Both after only its
            // start was extended, so its end is already extended by default.
            fork.Extend(EndPoints.Start);
            Assert.All(fork.Segments, s => Assert.True(s.IsExtendedStartPoint));
            Assert.Equal(EndPoints.Both, fork.EndLine.ExtendedPoints);
            // Truncating Both clears every segment, including ends that were extended by default.
            fork.Truncate(EndPoints.Both);
            Assert.All(fork.Segments, s => Assert.Equal(EndPoints.None, s.ExtendedPoints));
        }

        [Fact]
        public void ChannelsAndRangesLayTheirLinesOutAtTheirLevels()
        {
            var channel = new ChannelLines();
            // A channel's base and range lines are range segments at levels 0 and 100, both
            // extended at both ends.
            Assert.IsType<RangeLineSegment>(channel.BaseLine);
            Assert.Equal(0, ((RangeLineSegment)channel.BaseLine).Value);
            Assert.Equal(100, ((RangeLineSegment)channel.RangeLine).Value);
            Assert.All(channel.Segments, s => Assert.Equal(EndPoints.Both, s.ExtendedPoints));

            var proj = new ProjectionLines();
            // The projection tool has four segments; ProjectionB is checked through ToString
            // rather than Label.
            Assert.Equal(4, proj.Segments.Count);
            Assert.Equal("A", proj.ProjectionA.Label);
            Assert.Equal("B", proj.ProjectionB.ToString());

            var fiboChannel = new TrendFiboChannel();
            Assert.Equal(100, ((RangeLineSegment)fiboChannel.MoveLine).Value);
            Assert.Equal(EndPoints.Both, new TrendFiboFalsebreak().BaseLine.ExtendedPoints);
        }

        [Fact]
        public void FibonacciAndOtherToolsHaveTheirLinesAndLevels()
        {
            var fork = new TrendFiboPitchfork();
            Assert.Equal(EndPoints.None, fork.BaseLine.ExtendedPoints);
            Assert.Equal(EndPoints.Both, fork.CenterLine.ExtendedPoints);
            Assert.Equal(EndPoints.End, fork.StartLine.ExtendedPoints);
            Assert.Equal(4, new TrendRuler().Segments.Count);
            Assert.All(new SpeedLines().Segments, s => Assert.True(s.IsExtendedEndPoint));
            Assert.Single(new TimeZoneLines().Segments);
            // Fibonacci2 holds three middle levels; index 10 of FibonacciTZ is 89.
            Assert.Equal(new double[] { 38.2, 50, 61.8 }, RetracementLevels.Fibonacci2);
            Assert.Equal(89, RetracementLevels.FibonacciTZ[10]);
        }

        [Fact]
        public void ModelAndLineTypesMapToTheirStoredIds()
        {
            // GetID and GetType are inverse lookups. A type with no id, such as the base
            // TrendObject, gives -1, and an unused id such as 9 gives null.
            Assert.Equal(TrendModelType.FIB_PITCHFORK, TrendModelType.GetID(typeof(TrendFiboPitchfork)));
            Assert.Equal(typeof(AutoTrendLines), TrendModelType.GetType(TrendModelType.FIB_AUTO));
            Assert.Equal(-1, TrendModelType.GetID(typeof(TrendObject)));
            Assert.Null(TrendModelType.GetType(9));
            Assert.Equal(typeof(RangeArcSegment), TrendLineType.GetType(TrendLineType.RANGE_ARC));
            Assert.Equal(TrendLineType.FORKRANGE_LINE, TrendLineType.GetID(typeof(ForkRangeLineSegment)));
        }

        [Fact]
        public void CollectionKnowsEveryModelAndSerializesThem()
        {
            // The known-type list holds model classes, including the base TrendObject, but not
            // segment classes.
            Type[] known = TrendObjectCollection.GetKnownTypes();
            Assert.Contains(typeof(TrendFiboChannel), known);
            Assert.Contains(typeof(TrendObject), known);
            Assert.DoesNotContain(typeof(TrendLineSegment), known);

            var channel = new ChannelLines { Name = "c", Mirror = true };
            channel.RangeLine.EndPoint = new TrendPoint(T0, 42.5);
            var list = new TrendObjectCollection { channel };
            var ser = new DataContractSerializer(typeof(TrendObjectCollection));
            var ms = new MemoryStream();
            ser.WriteObject(ms, list);
            // Writing leaves the stream at its end, so it must be rewound before reading. Mirror,
            // the range level 100 and the end price 42.5 must all survive the round trip.
            ms.Position = 0;
            var back = (ChannelLines)((TrendObjectCollection)ser.ReadObject(ms))[0];
            Assert.True(back.Mirror);
            Assert.Equal(100, ((RangeLineSegment)back.RangeLine).Value);
            Assert.Equal(42.5, back.RangeLine.EndPoint.Price);
        }

        [Fact]
        public void ViewModelTurnsDataIntoModelsAndBack()
        {
            // The first two records fill the channel's own base and range lines in order.
            // "#FF0000" becomes ThemeColor.Red, and the end time is read back from the record's
            // timestamps.
            var data = new TrendObjectData { Type = TrendModelType.CHANNEL, Name = "ch" };
            data.Lines.Add(Line(TrendLineType.RANGE_LINE, 10, 12, "#FF0000"));
            data.Lines.Add(Line(TrendLineType.RANGE_LINE, 15, 17, "#0000FF", 100));
            data.Lines.Add(Line(TrendLineType.ARC, 11, 16, "#00FF00"));   // beyond the model's own lines: added
            var vm = new TrendViewModel();
            vm.AddItem(data);

            var model = (ChannelLines)vm.Items[0].TrendObject;
            Assert.Equal(ThemeColor.Red, model.BaseLine.Color);
            Assert.Equal(T0.AddHours(1), model.BaseLine.EndPoint.Time);
            Assert.Equal(EndPoints.End, model.BaseLine.ExtendedPoints);
            Assert.IsType<TrendArcSegment>(model.Segments[2]);

            // Going back, Properties stays null for a channel. Colours return as hex and the level
            // 100 is kept, as are the arc's type, the original timestamps and the Ext flags.
            TrendObjectData back = vm.GetTrendData().Objects[0];
            Assert.Equal(TrendModelType.CHANNEL, back.Type);
            Assert.Null(back.Properties);
            Assert.Equal("#0000FF", back.Lines[1].Color);
            Assert.Equal(100, back.Lines[1].Value);
            Assert.Equal(TrendLineType.ARC, back.Lines[2].Type);
            Assert.Equal(data.Lines[0].Time, back.Lines[0].Time);
            Assert.Equal(new[] { 0, 1 }, back.Lines[0].Ext);
        }

        [Fact]
        public void ViewModelIgnoresUnknownDataAndKeepsAutoLinesOnExpressionChange()
        {
            var vm = new TrendViewModel();
            // Id 9 maps to no model, so nothing is added.
            vm.AddItem(new TrendObjectData { Type = 9 });
            Assert.Empty(vm.Items);

            vm.AddItem(new TrendLine());
            vm.AddItem(new AutoTrendLines());
            // Index 0 is replaced by a ruler. Index 5 is past the two items, and the test only
            // needs that call and RemoveItem(5) to complete without throwing. An expression change
            // then removes every item except the AutoTrendLines.
            vm.UpdateItem(0, new TrendObjectData { Type = TrendModelType.RULER });
            Assert.IsType<TrendRuler>(vm.Items[0].TrendObject);
            vm.UpdateItem(5, new TrendObjectData { Type = TrendModelType.RULER });
            vm.RemoveItem(5);
            vm.RemoveAllOnExpressionChanged();
            Assert.IsType<AutoTrendLines>(Assert.Single(vm.Items).TrendObject);
        }

        [Fact]
        public void HexColoursConvertToThemeColoursAndBack()
        {
            // The hex must exactly match a theme colour, with or without a leading '#'; "#123457"
            // matches none and gives -1. A new segment's default colour converts to "#000000".
            Assert.Equal(ThemeColor.Red, "#FF0000".ToThemeColor());
            Assert.Equal(ThemeColor.LightPastelGreen, ColorConverter.HexToThemeColor("CCFFCC"));
            Assert.Equal((ThemeColor)(-1), "#123457".ToThemeColor());
            Assert.Equal("#00FFFF", ThemeColor.Cyan.ToHexColor());
            Assert.Equal("#000000", new TrendLineSegment().Color.ToHexColor());

            // In eight-digit hex the leading byte, 80 here, is alpha and is dropped, giving opaque
            // 12 34 56. Malformed or empty text gives Transparent.
            Assert.Equal(System.Drawing.Color.FromArgb(0x12, 0x34, 0x56), ColorConverter.HexToColor("#80123456"));
            Assert.Equal(System.Drawing.Color.Transparent, ColorConverter.HexToColor("#zz"));
            Assert.Equal(System.Drawing.Color.Transparent, ColorConverter.HexToColor(""));
        }

        [Fact]
        public void TimestampsAreUtcMillisecondsSinceTheEpoch()
        {
            // 2024-03-01 14:30 UTC is 1,709,303,400 seconds after the 1970 epoch, times 1000.
            // MAX_TIMESTAMP and DateTime.MaxValue map to each other in both directions.
            Assert.Equal(1709303400000d, T0.ToTimestamp());
            Assert.Equal(T0, 1709303400000d.ToDateTime());
            Assert.Equal(ExtensionMethods.MAX_TIMESTAMP, DateTime.MaxValue.ToTimestamp());
            Assert.Equal(DateTime.MaxValue, ExtensionMethods.MAX_TIMESTAMP.ToDateTime());
        }
    }
}
