/*
 * ChartPanelDataModelCollection is an ordered list of panel models that serializes as a plain
 * collection.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SelreVel.Studies;

namespace SelreVel.Charts.Models
{
    [CollectionDataContract]
    public class ChartPanelDataModelCollection : Collection<ChartPanelDataModel>
    {
        public ChartPanelDataModelCollection()
        {
        }
    }
}
