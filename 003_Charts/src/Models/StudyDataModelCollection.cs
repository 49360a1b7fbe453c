/*
 * StudyDataModelCollection is a serializable list of studies. The KnownType attribute names
 * GetKnownTypes, so the serializer accepts every type listed by Study.GetStudyTypes and derived
 * study types can round-trip.
 */
namespace SelreVel.Charts.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using SelreVel.Core.API;
    using SelreVel.Core.API.Instruments;
    using SelreVel.Core.API.TimeAndSales;
    using SelreVel.Core.API.TSC;
    using SelreVel.Studies;

    [CollectionDataContract]
    [KnownType("GetKnownTypes")]
    public class StudyDataModelCollection : Collection<Study>
    {
        /// <summary>
        /// Must stay static, parameterless and return types, because the KnownType attribute finds
        /// it by name.
        /// </summary>
        public static Type[] GetKnownTypes()
        {
            return Study.GetStudyTypes();
        }
    }
}
