/*
 * Builds an element scene for a solution's icon by converting the solution and dropping the
 * "Surrounding", "Terrain" and "Symbol" layers. If that conversion yields null, it falls back to
 * the scene of the solution's input.
 */
using System;
using System.Collections.Generic;
using NextDesignerElements;
using NextDesignerGeometry;
using NextDesignerGeometry.Extensions;

namespace NextDesignerConnector
{
    public static class ElementSceneComposer
    {
        public static ElementScene? ComposeSolutionIcon(Solution? solution, InputModel inputModel)
        {
            if (solution == null) return null;

            ElementScene elementScene = null;
            try
            {
                elementScene = solution?.ToElementScene().GetWithout(new HashSet<string> { "Surrounding", "Terrain", "Symbol" });
            }
            catch (Exception e)
            {
                var es = e.Message;
                // The assignment above never completed, so this returns null.
                return elementScene;
            }

            return elementScene != null ? elementScene : solution.Input.ToElementScene();
        }
    }
}
