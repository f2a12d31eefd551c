/*
 * Holds a list of meshes together with an Embree ray-tracing scene built from them once, at
 * construction. All ray queries go to that Embree scene. They are either occlusion tests (hit or
 * no hit) or intersection tests that give a distance, and distances are rescaled to world length.
 * The batch methods walk a ray list in order and count hits or misses, or track the longest
 * consecutive run of them. The RayResult overloads also return one classified copy per input ray,
 * in the same order. The scene can also be joined into one render mesh, turned into an element
 * scene, bounded, and compared mesh by mesh.
 */
using Embree;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NextDesignerMathematics.Data;
using NextDesignerGeometry.Converters;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Wrappers;
using NextDesignerGeometry.Enums;

namespace NextDesignerGeometry.Graphics
{
    public class Scene : IMeshRenderable, IElementSceneConvertable, IComparableWithinTolerance, IAxisBoundable
    {
        public List<Mesh> Meshes { get; }

        /// <summary>
        /// Built from the meshes held at construction time. Ray queries use this scene and do not
        /// read Meshes.
        /// </summary>
        private readonly Scene<EmbreeConverter.Model> _embreeScene;

        public Scene(List<Mesh> meshes)
        {
            // The meshes are copied into a new list before the Embree scene is built from this, so
            // Meshes is set by the time ToEmbree receives the scene.
            Meshes = meshes.ToList();
            _embreeScene = EmbreeConverter.ToEmbree(this);
        }

        public override string ToString()
        {
            return $"Scene -> Meshes: {Meshes.Count}";
        }

        public Interval3D ToInterval3D()
        {
            // An empty scene yields a zero-size interval at the origin instead of connecting an
            // empty list.
            if (Meshes.Count == 0) return new Interval3D(new Interval1D(0, 0), new Interval1D(0, 0), new Interval1D(0, 0));
            return Interval3D.Connect(Meshes.Select(element => element.ToInterval3D()).ToList());
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            return another is Scene sceneAnother
                   && ToleranceEquals(sceneAnother);
        }

        public Mesh ToRenderMesh()
        {
            return Mesh.JoinMeshes(Meshes);
        }

        public ElementScene ToElementScene()
        {
            var elements = new List<Element>();
            // Every mesh becomes one element with a white colour, in list order.
            foreach (var mesh in Meshes) elements.Add(new Element(mesh, Color.White));
            return new ElementScene(elements);
        }

        public bool DoesRayHit(Ray ray)
        {
            // Uses an occlusion query, which only reports whether anything is hit. It gives no
            // distance and no geometry id.
            return _embreeScene.Occludes(ray.ToEmbree());
        }

        public bool DoesRayHit(RayResult ray, out RayResult result)
        {
            var rayHit = DoesRayHit(ray.Ray);
            result = ray.CloneWithNewState(rayHit ? RayResultState.Hit : RayResultState.Miss);
            return rayHit;
        }

        /// <summary>
        /// The line is cast as a ray. A hit counts only when its distance does not exceed the
        /// line's length, so geometry beyond the line's end is ignored.
        /// </summary>
        public bool DoesIntersectsWith(Line line)
        {
            var distance = GetDistanceToRayMeshIntersection(line.ToRay());
            if (double.IsNaN(distance)) return false;
            if (distance > line.GetLength()) return false;
            return true;
        }

        public double GetDistanceToRayMeshIntersection(Ray ray)
        {
            var rayPacket = _embreeScene.Intersects(ray.ToEmbree());
            var intersection = rayPacket.ToIntersection(_embreeScene);
            // Embree measures the hit distance in multiples of the ray direction. Multiplying by
            // the direction length gives world distance, so a direction of length 2 hit at 3 gives
            // 6. NaN signals no hit.
            if (intersection.HasHit) return intersection.Distance * ray.Direction.GetLength();
            return double.NaN;
        }

        public int HowManyRaysHit(List<Ray> rays)
        {
            var hits = 0;
            foreach (var ray in rays) if (DoesRayHit(ray)) hits++;
            return hits;
        }

        public int HowManyRaysMiss(List<Ray> rays)
        {
            var misses = 0;
            foreach (var ray in rays) if (!DoesRayHit(ray)) misses++;
            return misses;
        }

        /// <summary>
        /// result receives one entry per input ray, in order, marked Hit or Miss. The return value
        /// counts only the misses.
        /// </summary>
        public int HowManyRaysMiss(List<RayResult> rays, out List<RayResult> result)
        {
            result = new List<RayResult>();
            var misses = 0;
            foreach (var ray in rays)
            {
                if (!DoesRayHit(ray.Ray))
                {
                    result.Add(ray.CloneWithNewState(RayResultState.Miss));
                    misses++;
                }
                else result.Add(ray.CloneWithNewState(RayResultState.Hit));
            }
            return misses;
        }

        /// <summary>
        /// Tracks the longest run of consecutive hits: hit, hit, miss, hit gives 2. Any miss resets
        /// the current run to zero.
        /// </summary>
        public int CountMaximumHitsInTheRow(List<Ray> rays)
        {
            var count = 0;
            var localCount = 0;
            foreach (var ray in rays)
            {
                if (DoesRayHit(ray)) localCount++;
                else localCount = 0;
                if (localCount > count) count = localCount;
            }
            return count;
        }

        /// <summary>
        /// A hit farther than maxDistance breaks the run just as a miss does. A hit at exactly
        /// maxDistance still counts.
        /// </summary>
        public int CountMaximumHitsInTheRowWithinDistance(List<Ray> rays, double maxDistance)
        {
            var count = 0;
            var localCount = 0;
            foreach (var ray in rays)
            {
                var distance = GetDistanceToRayMeshIntersection(ray);
                if (!double.IsNaN(distance) && distance <= maxDistance) localCount++;
                else localCount = 0;
                if (localCount > count) count = localCount;
            }
            return count;
        }

        /// <summary>
        /// A miss and a hit beyond maxDistance both extend the run, and only a hit within range
        /// resets it. Miss, far hit, near hit, miss gives 2.
        /// </summary>
        public int CountMaximumMissesInTheRowWithinDistance(List<Ray> rays, double maxDistance)
        {
            var count = 0;
            var localCount = 0;
            foreach (var ray in rays)
            {
                var distance = GetDistanceToRayMeshIntersection(ray);
                if (double.IsNaN(distance) || distance > maxDistance) localCount++;
                else localCount = 0;
                if (localCount > count) count = localCount;
            }
            return count;
        }

        public int CountMaximumMissesInTheRowWithinDistance(List<RayResult> rays, double maxDistance, 
            out List<RayResult> result)
        {
            result = new List<RayResult>();
            var count = 0;
            var localCount = 0;
            foreach (var ray in rays)
            {
                var distance = GetDistanceToRayMeshIntersection(ray.Ray);
                // A NaN distance is classed as Miss, and a finite distance beyond maxDistance as
                // HitButTooFar. Both extend the miss run.
                if (double.IsNaN(distance) || distance > maxDistance)
                {
                    result.Add(double.IsNaN(distance) ? 
                        ray.CloneWithNewState(RayResultState.Miss) : 
                        ray.CloneWithNewState(RayResultState.HitButTooFar));
                    localCount++;
                }
                else
                {
                    result.Add(ray.CloneWithNewState(RayResultState.Hit));
                    localCount = 0;
                }
                if(localCount > count) count = localCount;
            }
            return count;
        }

        public int FindMeshIdHitByRay(Ray ray)
        {
            var rayPacket = _embreeScene.Intersects(ray.ToEmbree());
            // Returns Embree's geometry id from the intersection query, cast to int.
            return (int) rayPacket.geomID;
        }

        private bool ToleranceEquals(Scene another)
        {
            // The comparison depends on order: meshes are matched by index, so the same meshes in
            // a different order compare unequal.
            if (Meshes.Count != another.Meshes.Count) return false;
            for (var i = 0; i < Meshes.Count; i++)
                if (!Meshes[i].ToleranceEquals(another.Meshes[i])) return false;
            return true;
        }
    }
}
