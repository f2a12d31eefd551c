using System.Reflection;

namespace CallaNex.Config
{
    using CallaNex.Config.Parameters;
    using CallaNex.Config.Parameters.Project;
    using CallaNex.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Deklarira šalbon, po kojem će parametri biti prepoznati kao postavke.
    /// Za svaku instancu ove klase, biti će potrebno definirati svojstvo tipa
    /// Parameter ili neki njezin izveden tip, geter čijeg vraća navedeni parametar.
    /// </summary>
    public abstract class SettingsBase
    {
        /// <summary>
        /// Kratak opis postavki kao cjelina i kako koristi parametre.
        /// U implementacijama se nevirtualno definira.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Jedinstveni GUID postavki kao cjeline.
        /// U implementacijama se nevirtualno definira.
        /// </summary>
        public abstract Guid Guid { get; }

        /// <summary>
        /// Ime sustava postavki kao cjeline, uređeno od CamelCase konvencije
        /// u uobičajenu engleski čitljivu verziju s razmacima.
        /// </summary>
        public virtual string DisplayName => Data.ToWordsFromCamelCase(GetType().Name);

        /// <summary>
        /// Ime klase u kojoj je sustav definiran.
        /// </summary>
        public virtual string ShortName => GetType().Name;

        /// <summary>
        /// Provjerava je li parametar zahtjev ulaznih parametara za generiranje rješenja.
        /// On uvik mora biti specificiran kako bi se rješenje moglo generirati.
        /// </summary>
        public static bool IsSolutionInputSpecificBounds(Parameter parameter)
        {
            // The list is built again on every call. Membership is an exact runtime type match, so
            // a class derived from one of these parameter types is not treated as a bounds input.
            var list = new List<Type>
            {
                typeof(BuildingFloorCount),
                typeof(BuildingLengthMinimum),
                typeof(BuildingLengthMaximum),
                typeof(BuildingDepthNS),
                typeof(BuildingDepthEW),
                typeof(ParcelDivisionAngle),
            };

            // The comparison uses GetType() equality rather than "is", so subclasses of a listed
            // type never match.
            foreach (var s in list)
                if (parameter.GetType() == s)
                    return true;

            // Any parameter type not listed, including null-free but unrelated types, is reported
            // as not requiring bounds.
            return false;
        }

        /// <summary>
        /// Provjerava je li parametar zahtjev ulaznih parametara za generiranje rješenja.
        /// On uvik mora biti specificiran kako bi se rješenje moglo generirati.
        /// </summary>
        public static bool IsSolutionInputSpecificValue(Parameter parameter)
        {
            // ParcelDivisionAngle is in this list and in the bounds list, so one parameter can
            // need both its value and its range specified.
            var list = new List<Type>
            {
                typeof(ProjectAnalyzeObstruction),
                typeof(ProjectName),
                typeof(LocationInnerCity),
                typeof(LocationLatitude),
                typeof(LocationLongitude),
                typeof(ProjectTrueNorthAngle),
                typeof(ProjectFlatAreaRatioCoefficient),
                typeof(ProjectBuildAreaRatioLimit),
                typeof(ProjectFloorAreaRatioLimit),
                typeof(ProjectMinimumDistanceBetweenBuildings),
                typeof(ApartmentRatio0Bedroom),
                typeof(ApartmentRatio1Bedroom),
                typeof(ApartmentRatio2Bedrooms),
                typeof(ApartmentRatio3Bedrooms),
                typeof(ApartmentRatio4Bedrooms),
                typeof(BuildingFloorHeight),
                typeof(BuildingGroundFloorHeight),
                typeof(BuildingTopFloorHeight),
                typeof(BuildingKneeWallHeight),
                typeof(BuildingRoofType),
                typeof(BuildingRoofPitchMinimumDeg),
                typeof(BuildingRoofPitchMaximumDeg),
                typeof(ParcelDivisionAngle),
            };

            // As with the bounds list, only the exact listed types match. Derived parameter types
            // fall through to false.
            foreach (var s in list)
                if (parameter.GetType() == s)
                    return true;

            // Types left out, for example ProjectYear or ProjectAnalyzeDaylight, are reported as
            // not required.
            return false;
        }

        /// <summary>
        /// Wrapper za MemberwiseClone.
        /// </summary>
        public SettingsBase CloneSettings()
        {
            // MemberwiseClone leaves the clone pointing at the same parameter objects as this
            // instance. The loop below replaces each one, so edits to the clone do not leak back.
            var clone = (SettingsBase) MemberwiseClone();

            // Parametri moraju biti dubinsko kopirani.
            foreach (var p in GetParameters())
                clone.TrySetParameter(p.GetClone());

            // Any field that is not a Parameter property stays shared by reference with the
            // original.
            return clone;
        }

        /// <summary>
        /// Za specificirani seed generira nasumičnu vrijednost za svaki od parametara ovog sustava
        /// unutar brojčane domene što je u svakom parametru specificirana. Npr. ako je parametar bool,
        /// nasumičnost će se pronalaziti između vrijednosti 1 i 0.
        /// </summary>
        public SettingsBase GetRandomized(int seed)
        {
            // The same seed gives the same values only if GetParameters returns properties in the
            // same order. Reflection does not guarantee that order.
            var r = new Random(seed);
            // This starts as a shallow copy. Every parameter is replaced below, so none stays
            // shared with this instance.
            var clone = (SettingsBase) MemberwiseClone();
            foreach (var p in GetParameters())
            {
                // The variable type is tested first. A plain continuous or discrete parameter
                // without bounds reaches the final else and is copied with its value unchanged.
                if (p is ParameterContinuousVariable)
                {
                    var par = p.GetClone() as ParameterContinuousVariable;
                    // NextDouble is in [0, 1), so the result lies in [LowerBound, UpperBound). For
                    // example, bounds 2 and 5 with a draw of 0.5 give 3.5. If the bounds are
                    // reversed, the value lands between them from the other side.
                    var val = (r.NextDouble() * (par.UpperBound - par.LowerBound)) + par.LowerBound;
                    par.Value = val;
                    clone.TrySetParameter(par.GetClone());
                }
                else if (p is ParameterDiscreteVariable)
                {
                    var par = p.GetClone() as ParameterDiscreteVariable;
                    // Next(n) excludes n, so the +1 makes UpperBound reachable. Bounds 1 and 3
                    // give Next(3), which is 0 to 2, so the value is 1 to 3. If UpperBound <
                    // LowerBound - 1, the argument is negative and Next throws.
                    var val = r.Next(par.UpperBound - par.LowerBound + 1) + par.LowerBound;
                    par.Value = val;
                    clone.TrySetParameter(par.GetClone());
                }
                else if (p is ParameterSwitch)
                {
                    var par = p.GetClone() as ParameterSwitch;
                    // Each switch is on or off with equal chance.
                    var val = r.Next(2) == 1;
                    par.Value = val;
                    clone.TrySetParameter(par.GetClone());
                }
                else
                {
                    // Text and any other parameter kinds keep their current value in the
                    // randomized copy.
                    clone.TrySetParameter(p.GetClone());
                }
            }
            return clone;
        }

        /// <summary>
        /// Vraća listu parametara ovog sustava postavki.
        /// </summary>
        public List<Parameter> GetParameters()
        {
            // Only public instance properties whose type is Parameter or derived are collected. A
            // property that holds null is added as a null entry.
            var list = new List<Parameter>();
            var propsNames = GetType().GetProperties();
            foreach (var pnam in propsNames)
                if (typeof(Parameter).IsAssignableFrom(pnam.PropertyType))
                    list.Add((Parameter)GetType().GetProperty(pnam.Name).GetValue(this));
            return list;
        }

        /// <summary>
        /// Postavlja parametar na sljedeći način. Pretraživanjem se nade koji to tip parametra 
        /// predstavlja ovaj konkretni parametar. Konstantne parametre stvarno nije teško nadjačati,
        /// dok se kod parametara defensable dijelovi bira samo da li će se preslikati samo
        /// vrijednost, samo raspon vrijednosti ili da se preslika sve. Ako se specificira true
        /// za obje te mogućnosti, efekt će biti da će se cijela vrijednost preslikati.
        /// </summary>
        /// <param name="parameter">Parametar koji će se preslikati.</param>
        /// <param name="setValue">Definira mogućnost prepisivanja trenutne vrijednosti parametra.</param>
        /// <param name="setBounds">Definira mogućnost prepisivanja raspona vrijednosti parametra.</param>
        public bool TrySetParameter(
            Parameter parameter,
            bool setValue = true,
            bool setBounds = true)
        {
            // A null parameter leaves the settings unchanged and reports failure.
            if (parameter is null)
                return false;
            
            // Nadi tip parametra.
            PropertyInfo pinfo = null;
            // If several properties can hold this parameter type, the last one found wins. Order
            // then depends on reflection order.
            var props = GetType().GetProperties();
            foreach (var p in props)
                if (p.PropertyType.IsAssignableFrom(parameter.GetType()))
                    pinfo = p;
            // The settings have no property of a compatible type, so nothing is written.
            if (pinfo is null)
                return false;

            // This is the current value. The casts below assume it has the same kind as the
            // incoming one. If it is null and setValue or setBounds is false, reading its members
            // throws.
            var s = GetType().GetProperty(pinfo.Name).GetValue(this) as Parameter;
            // The incoming object is cloned, so the caller's instance is never stored and later
            // edits to it have no effect here.
            var g = parameter.GetClone();

            // Preslikavaj ovisno o tome radi li se o diskretnoj ili kontinuiranoj varijabli.
            if (parameter is ParameterContinuousVariable)
            {
                var sc = (ParameterContinuousVariable) s;
                var gc = (ParameterContinuousVariable) g;
                // When the value is not to be overwritten, the current value is kept. The incoming
                // bounds are still taken, even if that value now lies outside them.
                if (!setValue)
                    gc.Value = sc.Value;
                if (!setBounds)
                {
                    gc.LowerBound = sc.LowerBound;
                    gc.UpperBound = sc.UpperBound;
                }
                parameter = gc;
            }
            else if (parameter is ParameterContinuous)
            {
                // A plain continuous parameter has no bounds, so setBounds is ignored here.
                var sc = (ParameterContinuous) s;
                var gc = (ParameterContinuous) g;
                if (!setValue)
                    gc.Value = sc.Value;
                parameter = gc;
            }
            else if (parameter is ParameterDiscreteVariable)
            {
                var sd = (ParameterDiscreteVariable) s;
                var gd = (ParameterDiscreteVariable) g;
                if (!setValue)
                    gd.Value = sd.Value;
                if (!setBounds)
                {
                    gd.LowerBound = sd.LowerBound;
                    gd.UpperBound = sd.UpperBound;
                }
                parameter = gd;
            }
            else if (parameter is ParameterDiscrete)
            {
                var sd = (ParameterDiscrete) s;
                var gd = (ParameterDiscrete) g;
                if (!setValue)
                    gd.Value = sd.Value;
                parameter = gd;
            }
            else if (parameter is ParameterSwitch)
            {
                var sd = (ParameterSwitch) s;
                var gd = (ParameterSwitch) g;
                if (!setValue)
                    gd.Value = sd.Value;
                parameter = gd;
            }
            
            // Aktualiziraj zadani parametar.
            GetType().GetProperty(pinfo.Name).SetValue(this, parameter);
            return true;
        }

        /// <summary>
        /// Vraća tekstualni zapis o parametrima u ovom sustavu.
        /// Vrlo je kompaktan, te nije pretjerano koristan u ispisu u konzolu
        /// za debug namjenu, nego jednostavno ljudima da vide koje su im
        /// postavke u parametrima. Formatirani tekst za ljude.
        /// </summary>
        public override string ToString()
        {
            // One line per parameter, in reflection order. A null parameter would throw here.
            return string.Join("\n", GetParameters().Select(p => p.ToString()).ToArray());
        }
    }
}
