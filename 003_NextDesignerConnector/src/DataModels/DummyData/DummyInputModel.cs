/*
 * Assembles a fixed InputModel of check zones, building zones, building lines and one excluded
 * zone, with every boundary given as literal coordinates. The pieces are linked only through
 * Guids. Each building zone's ParentGuid equals a check zone's Guid, and each building line's
 * third constructor argument equals a building zone's Guid. Check zones and the excluded zone use
 * Guid.Empty as parent. Building-line points reuse vertices of the zone they point to, so a zone
 * boundary and its line must be edited together to stay joined. Every getter builds new objects,
 * so calls can be made in any order.
 */
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using System.Collections.Generic;
using System;

namespace NextDesignerConnector.DataModels.DummyData
{
    public static class DummyInputModel
    {
        /// <summary>
        /// Calls each getter once, so the model holds three check zones, four building zones, four
        /// building lines and one excluded zone. A second call yields new objects carrying the same
        /// Guids.
        /// </summary>
        public static InputModel GetInputModel()
        {
            return new InputModel()
            {
                CheckZones = GetCheckZones(),

                BuildingZones = GetBuildingZones(),


                BuildingLines = GetBuildingLines(),

                ExcludedZones = new List<ExcludedZone>()
                {
                    CreateRectangle()
                }
            };
        }

        /// <summary>
        /// Wraps the rectangle from GetRectangle as an ExcludedZone whose parent argument is
        /// Guid.Empty, so no zone is named as its parent.
        /// </summary>
        public static ExcludedZone CreateRectangle()
        {
            return new ExcludedZone(GetRectangle(), Guid.Parse("f60edb1e-9b6e-4c51-897d-f40a51e7c296"),Guid.Empty)
            {
                Name = "Excluded"
            };
        }

        /// <summary>
        /// Corners run (15,10), (45,10), (45,50), (15,50) and back to (15,10). That gives width 30,
        /// height 40 and area 1200, and the signed shoelace area of +1200 means the ring runs
        /// counter-clockwise in a Y-up plane.
        /// </summary>
        public static Polyline GetRectangle()
        {
            return new Polyline(new List<Point>()
            {
                new Point(15,10),
                new Point(45,10),
                new Point(45,50),
                new Point(15,50),
                new Point(15,10),
            });
        }

        /// <summary>
        /// Check zone with eleven distinct vertices, closed by repeating (-31.40, 6.80). RegionA
        /// and RegionB use this Guid as ParentGuid, so changing it here breaks that link. The zone
        /// shares (-77.37, 217.32) and (-49.60, 228.35) with RegionA's boundary.
        /// </summary>
        public static CheckZone Get001Mu32()
        {
            // MaxFloorAreaRatioUnderground is NaN. NaN compares false with every number, including
            // itself, so code reading this value must test it with double.IsNaN rather than ==.
            return new CheckZone()
            {
                Color = System.Drawing.Color.FromArgb(253, 200, 189),


                Boundary = Polyline.FromJson(@"{""Points"":[{""X"":-31.402030118624679,""Y"":6.7986472621560098,""Z"":0.0},{""X"":-53.933083791227546,""Y"":60.971137179061773,""Z"":0.0},{""X"":-73.549842664098833,""Y"":109.58217807020992,""Z"":0.0},{""X"":-86.726406202651565,""Y"":133.43665406189393,""Z"":0.0},{""X"":-107.39459047681885,""Y"":166.01350382505916,""Z"":0.0},{""X"":-136.037755524565,""Y"":196.37418873026036,""Z"":0.0},{""X"":-77.370603042363655,""Y"":217.31628516700584,""Z"":0.0},{""X"":-49.597631422453557,""Y"":228.34612246742472,""Z"":0.0},{""X"":68.883500475087203,""Y"":43.464538186206482,""Z"":0.0},{""X"":66.828936368401628,""Y"":37.357812656438909,""Z"":0.0},{""X"":-24.587406801816542,""Y"":4.2347295784857124,""Z"":0.0},{""X"":-31.402030118624679,""Y"":6.7986472621560098,""Z"":0.0}]}"),
                Name = "001-M / U32",
                MaxBuildingCoverageRatio = 0.5,
                MaxFloorAreaRatioUnderground =  double.NaN,
                Guid = System.Guid.Parse(@"79ee1d1a-f141-4a36-bc32-e6c4b7ec2c04"),
                ParentGuid = Guid.Empty
            };
;        }

        /// <summary>
        /// Same colour, coverage ratio and NaN underground ratio as Get001Mu32. Its ten distinct
        /// vertices close on (123.92, -85.42). RegionC uses this zone's Guid as parent, and the
        /// vertex (99.70, -4.54) also appears in RegionC and in GetThird.
        /// </summary>
        public static CheckZone Get002Mu32()
        {
            return new CheckZone()
            {
                Color = System.Drawing.Color.FromArgb(253, 200, 189),    
            
           
                Boundary = Polyline.FromJson(@"{""Points"":[{""X"":123.91648704482941,""Y"":-85.424272806150839,""Z"":0.0},{""X"":120.09586661035428,""Y"":-90.616398012032732,""Z"":0.0},{""X"":84.926565687754191,""Y"":-94.339053820003755,""Z"":0.0},{""X"":77.579218698374461,""Y"":-90.028610252891667,""Z"":0.0},{""X"":36.47045459016226,""Y"":8.3286062076222152,""Z"":0.0},{""X"":38.865325868071523,""Y"":14.888471012352966,""Z"":0.0},{""X"":73.071683457412291,""Y"":27.407803087844513,""Z"":0.0},{""X"":81.106007390306331,""Y"":24.965368612203747,""Z"":0.0},{""X"":99.698949003010057,""Y"":-4.5365466587245464,""Z"":0.0},{""X"":115.36165797908325,""Y"":-41.159766596043482,""Z"":0.0},{""X"":123.91648704482941,""Y"":-85.424272806150839,""Z"":0.0}]}"),
                
                Name = "002-M / U32",
                MaxBuildingCoverageRatio = 0.5,
                MaxFloorAreaRatioUnderground = double.NaN,
                Guid = System.Guid.Parse(@"d9613f49-04c8-4670-8638-14f6cc7718bd"),
                ParentGuid = Guid.Empty
            };

        }

        /// <summary>
        /// Twelve distinct vertices closed by repeating (-22.70, -14.26). RegionD uses this zone's
        /// Guid as its ParentGuid.
        /// </summary>
        public static CheckZone Get003Mu32()
        {
            return new CheckZone()
            {
                Color = System.Drawing.Color.FromArgb(253, 200, 189),                  
                
                Boundary = Polyline.FromJson(@"{""Points"":[{""X"":-22.704310854489449,""Y"":-14.262966756476089,""Z"":0.0},{""X"":-20.310770902375225,""Y"":-7.7450882713310421,""Z"":0.0},{""X"":20.310770902375225,""Y"":7.7450882713310421,""Z"":0.0},{""X"":26.802504640189,""Y"":5.6883013444021344,""Z"":0.0},{""X"":67.37111474882113,""Y"":-90.904770809574984,""Z"":0.0},{""X"":64.5566682042554,""Y"":-95.997574468376115,""Z"":0.0},{""X"":33.144232199876569,""Y"":-99.197593936580233,""Z"":0.0},{""X"":27.430935180920642,""Y"":-100.46721549634822,""Z"":0.0},{""X"":16.687279428006151,""Y"":-101.24738146329764,""Z"":0.0},{""X"":6.9175415256177075,""Y"":-86.592774609685875,""Z"":0.0},{""X"":2.6111438975785859,""Y"":-78.108528536511585,""Z"":0.0},{""X"":-0.70260891650104902,""Y"":-69.031395840109326,""Z"":0.0},{""X"":-22.704310854489449,""Y"":-14.262966756476089,""Z"":0.0}]}"),
                Name = "003-M / U32",
                MaxBuildingCoverageRatio = 0.5,
                MaxFloorAreaRatioUnderground = double.NaN,
                Guid = System.Guid.Parse(@"aad4e559-f071-47a4-ba49-48a0af7e5f80"),
                ParentGuid = Guid.Empty
            };

        }

        /// <summary>
        /// List order gives InputModel.CheckZones as 001, 002, 003, each a newly built instance.
        /// </summary>
        public static List<CheckZone> GetCheckZones()
        {
            return new List<CheckZone>()
            {
                Get001Mu32(),
                Get002Mu32(),
                Get003Mu32()
            };
        }

        /// <summary>
        /// Building zone whose ParentGuid is check zone 001's Guid. It has seven distinct vertices
        /// and shares (-80.41, 132.78) and (-5.56, 159.63) with RegionB. Its edge from (-49.60,
        /// 228.35) to (-5.56, 159.63) is the segment GetFirst uses.
        /// </summary>
        public static BuildingZone GetRegionA()
        {

            // StructureRatio's five values sum to 0.25+0.12+0.47+0.14+0.02 = 1.00, and
            // StructureIntervals holds five intervals. RegionB, C and D repeat these values
            // exactly, along with the parking, length and depth settings. The regions differ only
            // in boundary, colour, name, Guids and MaxRelativeBuildingHeight: 16 here, 25 in B, 21
            // in C and D.
            return new BuildingZone()
            {
                Color = System.Drawing.Color.FromArgb(238, 249, 191),
                Boundary = Polyline.FromJson(@"{""Points"":[{""X"":-80.405416093475651,""Y"":132.78072456014343,""Z"":0.0},{""X"":-102.11131568299606,""Y"":167.51902222761419,""Z"":0.0},{""X"":-122.29129857569933,""Y"":189.6152859973954,""Z"":0.0},{""X"":-130.84575962094823,""Y"":198.22754745511338,""Z"":0.0},{""X"":-77.370603042363655,""Y"":217.31628516700584,""Z"":0.0},{""X"":-49.597631422453557,""Y"":228.34612246742472,""Z"":0.0},{""X"":-5.5613773653749377,""Y"":159.63060392462648,""Z"":0.0},{""X"":-80.405416093475651,""Y"":132.78072456014343,""Z"":0.0}]}"),
                Name = "A",

                MaxRelativeBuildingHeight = 16,
                StructureRatio = new StructureRatio(0.25, 0.12, 0.47, 0.14, 0.02),
                StructureIntervals = new StructureIntervals(
                    new Interval1D(36, 47),
                    new Interval1D(45, 54),
                    new Interval1D(56, 80),
                    new Interval1D(89, 112),
                    new Interval1D(113, 127)),
                ParkingMultiplier = new ParkingMultiplier(1, 1, 1.4, 2, 3, 1, 0, 35),
                BuildingLength = new Interval1D(10, 1000),
                BuildingDepthNS = new Interval1D(6, 10),
                BuildingDepthEW = new Interval1D(10, 15),

                Guid = System.Guid.Parse(@"34da2c8f-58eb-49f7-90d0-8ef8579fd4c6"),
                ParentGuid = Guid.Parse(@"79ee1d1a-f141-4a36-bc32-e6c4b7ec2c04"),
            };
        }


        /// <summary>
        /// Building zone also under check zone 001. Its closing edge from (-5.56, 159.63) back to
        /// (68.37, 44.26) is the segment GetSecond uses.
        /// </summary>
        public static BuildingZone GetRegionB()
        {
            return new BuildingZone()
            {
                Color = System.Drawing.Color.FromArgb(253, 200, 189),
                Boundary = Polyline.FromJson(@"{""Points"":[{""X"":68.374723844055552,""Y"":44.258448812179267,""Z"":0.0},{""X"":-24.564779138367157,""Y"":10.402825316530652,""Z"":0.0},{""X"":-28.214941122743767,""Y"":12.148554961197078,""Z"":0.0},{""X"":-66.160370212979615,""Y"":104.6671470568981,""Z"":0.0},{""X"":-80.162718967243563,""Y"":132.39231011189986,""Z"":0.0},{""X"":-80.405416093475651,""Y"":132.78072456014343,""Z"":0.0},{""X"":-5.56137736531673,""Y"":159.63060392462648,""Z"":0.0},{""X"":68.374723844055552,""Y"":44.258448812179267,""Z"":0.0}]}"),
                Name = "B",
                
                MaxRelativeBuildingHeight = 25,
                StructureRatio = new StructureRatio(0.25, 0.12, 0.47, 0.14, 0.02),
                StructureIntervals = new StructureIntervals(
                    new Interval1D(36, 47),
                    new Interval1D(45, 54),
                    new Interval1D(56, 80),
                    new Interval1D(89, 112),
                    new Interval1D(113, 127)),
                ParkingMultiplier = new ParkingMultiplier(1, 1, 1.4, 2, 3, 1, 0, 35),
                BuildingLength = new Interval1D(10, 1000),
                BuildingDepthNS = new Interval1D(6, 10),
                BuildingDepthEW = new Interval1D(10, 15),

                Guid = System.Guid.Parse(@"f98352a4-d2dd-4f09-ba72-b044ce63a9f5"),
                ParentGuid = Guid.Parse(@"79ee1d1a-f141-4a36-bc32-e6c4b7ec2c04"),
            };

        }


        /// <summary>
        /// Building zone under check zone 002, with ten distinct vertices. GetThird follows its
        /// edges (81.47, 24.38) to (99.70, -4.54) to (100.13, -5.55). GetFourth follows its edge
        /// (115.40, -41.38) to (123.73, -84.47), so two building lines point to this zone.
        /// </summary>
        public static BuildingZone GetRegionC()
        {
            return new BuildingZone()
            {
                Color = System.Drawing.Color.FromArgb(211, 212, 233),
                Boundary = Polyline.FromJson(@"{""Points"":[{""X"":100.13150809222134,""Y"":-5.5479749297956005,""Z"":0.0},{""X"":74.852377495903056,""Y"":-14.91612332733348,""Z"":0.0},{""X"":90.819268369697966,""Y"":-50.768783372361213,""Z"":0.0},{""X"":115.40379627561197,""Y"":-41.377799110254273,""Z"":0.0},{""X"":123.73262968315976,""Y"":-84.472955688717775,""Z"":0.0},{""X"":86.279446535219902,""Y"":-88.2488896844443,""Z"":0.0},{""X"":82.577406766125932,""Y"":-85.888968017534353,""Z"":0.0},{""X"":42.80104304489214,""Y"":9.6165524970274419,""Z"":0.0},{""X"":81.473234098695684,""Y"":24.382680220878683,""Z"":0.0},{""X"":99.698949003010057,""Y"":-4.5365466587245464,""Z"":0.0},{""X"":100.13150809222134,""Y"":-5.5479749297956005,""Z"":0.0}]}"),
                Name = "C",

                MaxRelativeBuildingHeight = 21,
                StructureRatio = new StructureRatio(0.25, 0.12, 0.47, 0.14, 0.02),
                StructureIntervals = new StructureIntervals(
                    new Interval1D(36, 47),
                    new Interval1D(45, 54),
                    new Interval1D(56, 80),
                    new Interval1D(89, 112),
                    new Interval1D(113, 127)),
                ParkingMultiplier = new ParkingMultiplier(1, 1, 1.4, 2, 3, 1, 0, 35),
                BuildingLength = new Interval1D(10, 1000),
                BuildingDepthNS = new Interval1D(6, 10),
                BuildingDepthEW = new Interval1D(10, 15),

                Guid = System.Guid.Parse(@"0b1da1a8-9e49-4c39-9e16-0a3946c4279b"),
                ParentGuid = Guid.Parse(@"d9613f49-04c8-4670-8638-14f6cc7718bd"),
            };

        }


        /// <summary>
        /// Building zone under check zone 003, with eight distinct vertices closed on (-13.61,
        /// -11.06). No building line here uses its Guid, so it is the only building zone without
        /// one.
        /// </summary>
        public static BuildingZone GetRegionD()
        {
            return new BuildingZone()
            {
                Color = System.Drawing.Color.FromArgb(237, 225, 191),
                Boundary = Polyline.FromJson(@"{""Points"":[{""X"":-13.61231205065269,""Y"":-11.057117084041238,""Z"":0.0},{""X"":20.382982913870364,""Y"":1.5010712944203988,""Z"":0.0},{""X"":22.37549524923088,""Y"":0.60122701385989785,""Z"":0.0},{""X"":60.624127340444829,""Y"":-90.561250035068952,""Z"":0.0},{""X"":31.563459336000959,""Y"":-93.486542109516449,""Z"":0.0},{""X"":24.563146465807222,""Y"":-94.75165889330674,""Z"":0.0},{""X"":11.550509554101154,""Y"":-73.564127998310141,""Z"":0.0},{""X"":-1.3808211472351104,""Y"":-39.374473340925761,""Z"":0.0},{""X"":-13.61231205065269,""Y"":-11.057117084041238,""Z"":0.0}]}"),
                Name = "D",
                
                MaxRelativeBuildingHeight = 21,
                StructureRatio = new StructureRatio(0.25, 0.12, 0.47, 0.14, 0.02),
                StructureIntervals = new StructureIntervals(
                    new Interval1D(36, 47),
                    new Interval1D(45, 54),
                    new Interval1D(56, 80),
                    new Interval1D(89, 112),
                    new Interval1D(113, 127)),
                ParkingMultiplier = new ParkingMultiplier(1, 1, 1.4, 2, 3, 1, 0, 35),
                BuildingLength = new Interval1D(10, 1000),
                BuildingDepthNS = new Interval1D(6, 10),
                BuildingDepthEW = new Interval1D(10, 15),

                Guid = System.Guid.Parse(@"ea2ea2ef-d404-4392-9973-319d89e6dac3"),
                ParentGuid = Guid.Parse(@"aad4e559-f071-47a4-ba49-48a0af7e5f80"),
            };

        }


        /// <summary>
        /// List order gives InputModel.BuildingZones as A, B, C, D.
        /// </summary>
        public static List<BuildingZone> GetBuildingZones()
        {
            return new List<BuildingZone>()
            {
                GetRegionA(),
                GetRegionB(),
                GetRegionC(),
                GetRegionD()
            };
        }

        /// <summary>
        /// The third argument equals RegionA's Guid. The two-point polyline is open, unlike the
        /// closed zone boundaries.
        /// </summary>
        public static BuildingLine GetFirst()
        {
            return new BuildingLine(Polyline.FromJson(@"{""Points"":[{""X"":-49.597631422453557,""Y"":228.34612246742472,""Z"":0.0},{""X"":-5.56137736531673,""Y"":159.63060392462648,""Z"":0.0}]}"), System.Guid.Parse(@"6908ae27-18e2-402b-87bb-62732c2ec5b9"), Guid.Parse(@"34da2c8f-58eb-49f7-90d0-8ef8579fd4c6"));
        }
       
        /// <summary>
        /// The third argument equals RegionB's Guid. Its start point repeats GetFirst's end point,
        /// so the two lines meet at (-5.56, 159.63).
        /// </summary>
        public static BuildingLine GetSecond()
        {
            return new BuildingLine(Polyline.FromJson(@"{""Points"":[{""X"":-5.56137736531673,""Y"":159.63060392462648,""Z"":0.0},{""X"":68.374723844055552,""Y"":44.258448812179267,""Z"":0.0}]}"),System.Guid.Parse(@"f5dc2a3c-9a32-4a88-b270-f11c79659c94"),Guid.Parse(@"f98352a4-d2dd-4f09-ba72-b044ce63a9f5"));
        }
        /// <summary>
        /// Open three-point line whose third argument equals RegionC's Guid. Its middle point is
        /// also a vertex of check zone 002.
        /// </summary>
        public static BuildingLine GetThird()
        {
            return new BuildingLine(Polyline.FromJson(@"{""Points"":[{""X"":81.473234098695684,""Y"":24.382680220878683,""Z"":0.0},{""X"":99.698949003010057,""Y"":-4.5365466587245464,""Z"":0.0},{""X"":100.13150809222134,""Y"":-5.5479749297956005,""Z"":0.0}]}"),System.Guid.Parse(@"cae3673a-f306-4cb9-bba4-0a43b53ccee6"),Guid.Parse(@"0b1da1a8-9e49-4c39-9e16-0a3946c4279b"));
        }
        /// <summary>
        /// Also points to RegionC, but runs along a separate edge of that zone and does not touch
        /// GetThird.
        /// </summary>
        public static BuildingLine GetFourth()
        {
            return new BuildingLine(Polyline.FromJson(@"{""Points"":[{""X"":115.40379627561197,""Y"":-41.377799110254273,""Z"":0.0},{""X"":123.73262968315976,""Y"":-84.472955688717775,""Z"":0.0}]}"),System.Guid.Parse(@"81a99441-2782-49f1-8632-1f4fd940668d"),Guid.Parse(@"0b1da1a8-9e49-4c39-9e16-0a3946c4279b"));
        }


        /// <summary>
        /// In order First to Fourth, the third arguments name zones A, B, C and C.
        /// </summary>
        public static List<BuildingLine> GetBuildingLines()
        {
            return new List<BuildingLine>()
            {
                GetFirst(),
                GetSecond(),
                GetThird(),
                GetFourth()
            };
        }
    }
}
