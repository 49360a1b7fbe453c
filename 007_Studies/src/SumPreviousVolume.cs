/*
 * Computes, for each bar, a rolling sum of N non-NaN volumes from the chart's volume series and
 * puts the result in the study's single line. By default each bar gets the sum of the N valid
 * volumes before it. With ForceSumVol the sum ends at and includes the current bar. NaN volumes
 * produce NaN and are left out of every window.
 */
using SelreVel.Core.API.Price;
using SelreVel.Studies.Properties;
using SelreVel.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelreVel.Studies
{
    /// <summary>
    /// Sum previous volumes in N trading days.
    /// </summary>
    [DataContract]
    public class SumPreviousVolume : Study
    {
        #region Constructor

        public SumPreviousVolume()
        {
            Parameters = new SumPreviousVolumeParameters();
            DefaultScale = AspenScale.AspenScaleInteger;
            // A single integer-scaled line is drawn in the volume theme color.
            Lines.Add(new StudyLine(Resources.Vol, 1, ThemeColor.VOLUME_TOP, PlotType.Line));
            Lines[0].Color = ThemeColor.VOLUME_TOP;
        }
        #endregion

        #region Public Members

        public override void Calculate(StudyCache cache)
        {
            // Return data series
            System.Collections.Generic.IList<double> data = cache.VolumeSeries;
            SumPreviousVolumeParameters parameters = Parameters as SumPreviousVolumeParameters;
            int day = parameters.Day;
            List<double> sumVol = new List<double>();

            // Requires more bars than the day count. Otherwise no array is assigned and the line
            // keeps its earlier data.
            if (data != null && data.Count > day)
            {
                // Need to calculate from left to right because the bars need the previous valid value.
                List<double> previousVolumes = new List<double>();
                // Example with N=3 and volumes 10,20,30,40,50. The default mode gives
                // NaN,NaN,NaN,60,90 and the forced mode gives NaN,NaN,60,90,120.
                if (!parameters.ForceSumVol)
                {
                    double previousTotalVol = double.NaN;
                    for (int i = 0; i < data.Count; i++)
                    {
                        // Do not add NaN value
                        // But don't set previousTotalVol as NaN. NaN value might valid ( because of TSE mode )
                        if (!double.IsNaN(data[i]))
                        {
                            previousVolumes.Add(data[i]);
                            if (previousVolumes.Count >= day)
                            {
                                // The stored total is the sum of the previous N volumes. It is
                                // output first and then slid forward by dropping the oldest value
                                // and adding the current one.
                                if (!double.IsNaN(previousTotalVol))
                                {
                                    sumVol.Add(previousTotalVol);

                                    previousTotalVol = previousTotalVol - previousVolumes[0] + data[i];
                                    previousVolumes.RemoveAt(0);
                                }
                                else
                                {
                                    // The first full window only sets up the total. Its bar is
                                    // still NaN because N earlier values are not available yet.
                                    previousTotalVol = previousVolumes.Sum();
                                    // Ignore bars without enough previous records
                                    sumVol.Add(double.NaN);    
                                }
                            }
                            else
                            {
                                // Ignore bars without enough previous records
                                sumVol.Add(double.NaN);    
                            }
                        }
                        else
                        {
                            // A NaN volume keeps its position as NaN, so the output stays aligned
                            // with the input bars.
                            sumVol.Add(double.NaN);
                        }
                    }
                }
                else
                {
                    // Force to add NaN data
                    double previousTotalVol = double.NaN;
                    for (int i = 0; i < data.Count; i++)
                    {
                        // Do not add NaN value
                        // But don't set previousTotalVol as NaN. NaN value might valid ( because of TSE mode )
                        if (!double.IsNaN(data[i]))
                        {
                            previousVolumes.Add(data[i]);
                            if (previousVolumes.Count >= day)
                            {
                                if (!double.IsNaN(previousTotalVol))
                                {
                                    // Here the total is slid forward before output, so every value
                                    // includes the current bar.
                                    previousTotalVol = previousTotalVol - previousVolumes[0] + data[i];
                                    sumVol.Add(previousTotalVol);

                                    previousVolumes.RemoveAt(0);
                                }
                                else
                                {
                                    // The first full window already outputs its sum, one bar
                                    // earlier than in the default mode.
                                    previousTotalVol = previousVolumes.Sum();
                                    sumVol.Add(previousTotalVol);    
                                }
                            }
                            else
                            {
                                // Ignore bars without enough previous records
                                sumVol.Add(double.NaN);    
                            }
                        }
                        else
                        {
                            sumVol.Add(double.NaN);
                        }
                    }
                }

                // Assigned only after the loop, and its length equals the input length.
                Line.DataArray = sumVol;
            }
        }

        #endregion
    }
}
