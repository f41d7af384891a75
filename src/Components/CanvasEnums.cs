/*
 * Option sets shared by the drawing components, including display modes, marker shapes and hit
 * results.
 */
using System;

namespace OpenGLCanvas2DProps.Components
{
    /// <summary>
    /// ValuedPolygon draws values for PolygonOnly and PolygonWithMesh, and draws its mesh for
    /// MeshOnly and PolygonWithMesh.
    /// </summary>
    public enum ValuedPolygonDisplayMode
    {
        /// <summary>
        /// Only nodes are displayed.
        /// </summary>
        Bare,
        /// <summary>
        /// The polygon is displayed.
        /// </summary>
        PolygonOnly,
        /// <summary>
        /// The mesh is displayed.
        /// </summary>
        MeshOnly,
        /// <summary>
        /// The polygon and the mesh are displayed.
        /// </summary>
        PolygonWithMesh
    }

    public enum SimpleMarkerStyle
    {
        Square,
        Circle
    }

    public enum LineDirection
    {
        Vertical,
        Horizontal
    };

    /// <summary>
    /// Flags let edge hits combine: a top-left corner gives EdgeTop | EdgeLeft, value 5, while
    /// Outside, being 0, sets no flag.
    /// </summary>
    [Flags]
    public enum HitResult
    {
        Outside = 0,
        EdgeTop = 1,
        EdgeBottom = 2,
        EdgeLeft = 4,
        EdgeRight = 8,
        Inside = 16
    };

    public enum NodeAppearanceType
    {
        Normal,
        First,
        Last,
        Highlighted
    };

    public enum QuadDisplayType
    {
        /// <summary>
        /// Solid color.
        /// </summary>
        Fill,
        /// <summary>
        /// Colored outline.
        /// </summary>
        Outline
    }
}
