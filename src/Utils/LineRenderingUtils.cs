/*
 * Builds a fill gradient and an outline gradient for a line renderer from a color and three
 * display flags. The fill uses the given color, and the outline uses black. The flags choose the
 * alpha levels, and the outline runs at half the fill's levels.
 */
using System;
using UnityEngine;

namespace Utils
{
    public static class LineRenderingUtils
    {
        private const float compareModeGradientAlpha = 0.2f;
        private const float ReportGradientAlpha = 0.75f;
        private const float ActiveGradientStartingAlpha = 0.85f;
        private const float ActiveGradientEndingAlpha = 1.0f;
        private const float FlatViewRenderingAlpha = 1.0f;


        public static Tuple<Gradient, Gradient> GetGradientsForLineRenderers(bool isActive, bool isReport, bool isFlatView,
            Color color)
        {
            var lineRendererColor = new Gradient();
            var lineRendererColorKeys = new[] {
                new GradientColorKey(color, 0.0f),
                new GradientColorKey(color, 1.0f) };

            var lineRendererOutlineColor = new Gradient();
            var lineRendererOutlineColorKeys = new[] {
                new GradientColorKey(Color.black, 0.0f),
                new GradientColorKey(Color.black, 1.0f) };

            // isReport wins over isActive, which wins over isFlatView. For example, an active line
            // that is not a report goes from 0.85 to 1.0, and all flags false give 0.2 throughout.
            var fromAlpha = isReport ? ReportGradientAlpha : isActive ? ActiveGradientStartingAlpha : isFlatView ? FlatViewRenderingAlpha : compareModeGradientAlpha;
            var toAlpha = isReport ? ReportGradientAlpha : isActive ? ActiveGradientEndingAlpha : isFlatView ? FlatViewRenderingAlpha : compareModeGradientAlpha;
            var hasMiddlePoint = !isReport && !isActive && !isFlatView;

            // Only active lines start at half fromAlpha; the others start at zero. The fill
            // reaches fromAlpha at 0.1, or at 0.5 in compare mode. For example, an active line
            // goes 0.425, 0.85, 1.0.
            var colorsAlpha = new[] {
                new GradientAlphaKey(isActive ? fromAlpha / 2.0f : 0.0f, 0.0f),
                new GradientAlphaKey(fromAlpha, hasMiddlePoint ? 0.5f : 0.1f),
                new GradientAlphaKey(toAlpha, 1.0f) };
            // For example, report mode gives 0, 0.375, 0.375.
            var outlineColorsAlpha = new[] {
                new GradientAlphaKey(0.0f, 0.0f),
                new GradientAlphaKey(fromAlpha / 2.0f, 0.1f),
                new GradientAlphaKey(toAlpha / 2.0f, 1.0f) };

            lineRendererColor.SetKeys(lineRendererColorKeys, colorsAlpha);
            lineRendererOutlineColor.SetKeys(lineRendererOutlineColorKeys, outlineColorsAlpha);

            // Item1 is the fill gradient and Item2 is the outline gradient.
            return new Tuple<Gradient, Gradient>(lineRendererColor, lineRendererOutlineColor);
        }
    }
}
