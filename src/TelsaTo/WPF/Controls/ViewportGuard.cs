/*
 * Moves an element on a Canvas to the center of that canvas when it lies fully or mostly off the
 * canvas's area, by writing Canvas.Left/Top, and returns whether it moved.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelsaTo.WPF.Controls
{
    /// <summary>
    /// 统一确保关键UI元素在视口内可见
    /// 方案：集中管理位置计算，确保元素在可视范围内
    /// </summary>
    public static class ViewportGuard
    {
        /// <summary>
        /// 确保元素在Canvas父容器的可见视口内
        /// 如果元素超出视口，将其居中放置
        /// </summary>
        /// <param name="element">要检查的UI元素</param>
        /// <returns>是否需要调整位置</returns>
        public static bool CenterIfOutOfView(FrameworkElement element)
        {
            // Only elements whose direct parent is a Canvas are handled; a null element or any
            // other parent returns false and is left alone.
            if (element?.Parent is not Canvas parentCanvas)
                return false;

            double canvasWidth = parentCanvas.ActualWidth;
            double canvasHeight = parentCanvas.ActualHeight;

            // Before layout the canvas size is still zero, so visibility cannot be judged yet.
            if (canvasWidth <= 0 || canvasHeight <= 0)
                return false;

            double left = Canvas.GetLeft(element);
            double top = Canvas.GetTop(element);

            // 处理NaN值
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            // Size falls back from the laid-out size to the set Width or Height; if neither is
            // positive it stays 0, and only the top-left corner is tested.
            double elementWidth = element.ActualWidth > 0
                ? element.ActualWidth
                : (element.Width > 0 ? element.Width : 0);
            double elementHeight = element.ActualHeight > 0
                ? element.ActualHeight
                : (element.Height > 0 ? element.Height : 0);

            // 检查是否超出视口
            bool isOutOfViewport =
                left >= canvasWidth ||
                top >= canvasHeight ||
                (elementWidth > 0 && left + elementWidth <= 0) ||
                (elementHeight > 0 && top + elementHeight <= 0);

            // 检查中心点是否在视口外，或可见比例低于30%
            if (!isOutOfViewport && elementWidth > 0 && elementHeight > 0)
            {
                double elementCenterX = left + elementWidth / 2;
                double elementCenterY = top + elementHeight / 2;
                bool centerOutOfViewport =
                    elementCenterX < 0 || elementCenterX > canvasWidth ||
                    elementCenterY < 0 || elementCenterY > canvasHeight;

                // Overlap of element and canvas on each axis; e.g. canvas 800x600 and element
                // 200x100 at left 750, top 0 give 50x100 visible, ratio 0.25, so the element is
                // moved to (300, 250).
                double visibleWidth = Math.Min(left + elementWidth, canvasWidth) - Math.Max(left, 0);
                double visibleHeight = Math.Min(top + elementHeight, canvasHeight) - Math.Max(top, 0);
                double visibleRatio = (visibleWidth > 0 && visibleHeight > 0)
                    ? (visibleWidth * visibleHeight) / (elementWidth * elementHeight)
                    : 0;

                bool mostlyOutside = visibleWidth <= 0 || visibleHeight <= 0 || visibleRatio < 0.3;

                if (!centerOutOfViewport && !mostlyOutside)
                    return false; // 无需调整
            }
            else if (!isOutOfViewport)
            {
                // The element is not fully outside but has no known size, so partial visibility
                // cannot be measured.
                return false; // 无法检查尺寸，保持原样
            }

            // 需要调整：将元素居中放置
            double centerX = elementWidth > 0 ? (canvasWidth - elementWidth) / 2 : canvasWidth / 2;
            double centerY = elementHeight > 0 ? (canvasHeight - elementHeight) / 2 : canvasHeight / 2;

            // 确保在可见范围内
            centerX = Math.Max(0, centerX);
            // An element larger than the canvas gets a negative centered offset; clamping pins its
            // top-left corner to the canvas origin instead.
            centerY = Math.Max(0, centerY);

            Canvas.SetLeft(element, centerX);
            Canvas.SetTop(element, centerY);

            return true;
        }
    }
}
