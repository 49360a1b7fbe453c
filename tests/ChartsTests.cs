using System;
using System.Collections.Generic;
using SelreVel.Charts;
using SelreVel.Charts.Models;
using SelreVel.Windows.Media;
using Xunit;

namespace Aspen.Tests
{
    public class ChartsTests
    {
        [Fact]
        public void SeasonalTakesItsTypeFromTheFirstLetterAndKeepsDepthAndCycleInRange()
        {
            Assert.Equal(SeasonalType.Daily, Seasonal.ParseType("d"));
            Assert.Equal(SeasonalType.Weekly, Seasonal.ParseType("Week"));
            Assert.Equal(SeasonalType.Monthly, Seasonal.ParseType("M"));
            Assert.Equal(SeasonalType.Yearly, Seasonal.ParseType("Annual"));
            Assert.Equal(SeasonalType.Yearly, Seasonal.ParseType("x"));
            Assert.Throws<ArgumentNullException>(() => Seasonal.ParseType(null));

            var seasonal = new Seasonal(60, 0, SeasonalType.Monthly);   // both out of range: defaults stay
            Assert.Equal(5, seasonal.Depth);
            Assert.Equal(1, seasonal.Cycle);
            seasonal.Depth = 50;
            seasonal.Cycle = 1000;
            Assert.Equal(50, seasonal.Depth);
            Assert.Equal(1000, seasonal.Cycle);
        }

        [Fact]
        public void StudyColorsWrapAroundAndCandleColorsSkipTheUsedOnes()
        {
            var colors = new StudyColors();
            Assert.Equal(colors[0], colors[colors.Count]);
            Assert.Equal(ThemeColor.BarBlue, colors[-1]);

            var candle = new CandleStudyColors();
            var used = new List<ThemeColor> { ThemeColor.BarBlue, ThemeColor.BarOrange };
            Assert.Equal(ThemeColor.BarPurple, candle.GetNextColor(used, ThemeColor.Red));
            used.AddRange(new[] { ThemeColor.BarPurple, ThemeColor.BarPink });
            Assert.Equal(ThemeColor.Red, candle.GetNextColor(used, ThemeColor.Red));
        }

        [Fact]
        public void TableTemplateKeepsFieldsByPanelAndStudy()
        {
            var template = new ChartTableTemplate();
            template.AddField("MA", 0, 1, 0, "MA 10");
            template.AddField("Trigger", 0, 1, (int)ChartTableFieldTemplate.FieldType.TriggerPrice, null);

            var fields = template.GetFieldList(0, 1);
            Assert.Equal(2, fields.Count);
            Assert.Equal(ChartTableFieldTemplate.FieldType.TriggerPrice, fields[1].Type);
            Assert.Null(template.GetFieldList(0, 2));
            Assert.Null(template.GetFieldList(1, 1));
        }
    }
}
