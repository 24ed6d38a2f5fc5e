/*
 * Builds and caches small preview textures of easing curves. Get keys a static dictionary by
 * easing type and calls Make only when the lookup yields null. Make paints a background and two
 * horizontal limit lines, then plots the easing function as connected line segments across the
 * width.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel {
    public class EasingImage {

        /// <summary>
        /// 根据类型获取图片
        /// </summary>
        public static Texture2D Get(SEasingType type) {
            var image = caches.Get((int)type);
            if (image == null) {
                // The new texture is stored under the same int key, so each type's texture is
                // built once and later calls return that shared instance.
                image = Make(SEasing.GetFunc(type));
                caches.Add((int)type, image);
            }
            return image;
        }

        /// <summary>
        /// 创建缓动曲线图片
        /// </summary>
        public static Texture2D Make(Func<float, float> func) {
            var image = new Texture2D(width, height, TextureFormat.RGB24, false, false);
            image.FillColor(backgroundColor);
            image.DrawLine(0, limitPixel, image.width, limitPixel, limitColor);
            image.DrawLine(0, image.height - limitPixel, image.width, image.height - limitPixel, limitColor);
            // The curve starts at (0, limitPixel), the row where an output of 0 maps, so the loop
            // can begin at i = 1.
            var xx = 0;
            var yy = limitPixel;
            for (int i = 1; i < width; ++i) {
                // With 100x100 and limitPixel 20, an output of 1 maps to 1 * 59 + 20 = 79 and an
                // output of 0 maps to 20.
                var y = (int)(func(i / (width - 1f)) * (height - (limitPixel * 2 + 1)) + limitPixel);
                // Outputs that overshoot 0..1 are clamped to the texture's rows.
                if (y < 0) y = 0;
                else if (y > image.height) y = image.height;
                image.DrawLine(xx, yy, i, y, lineColor);
                xx = i;
                yy = y;
            }
            // Apply uploads the drawn pixels so the texture shows them.
            image.Apply();
            return image;
        }

        /// <summary>
        /// 缓动图片缓冲
        /// </summary>
        private static Dictionary<int, Texture2D> caches = new Dictionary<int, Texture2D>();

        /// <summary>
        /// 限制线距离两边的像素长度
        /// </summary>
        private static int limitPixel = 20;

        /// <summary>
        /// 宽度
        /// </summary>
        private static int width = 100;

        /// <summary>
        /// 高度
        /// </summary>
        private static int height = 100;

        /// <summary>
        /// 背景颜色
        /// </summary>
        private static Color backgroundColor = new Color(0.5f, 0.5f, 0.5f);

        /// <summary>
        /// 线的颜色
        /// </summary>
        private static Color lineColor = Color.cyan;

        /// <summary>
        /// 限制线的颜色
        /// </summary>
        private static Color limitColor = new Color(0.6f, 0.6f, 0.6f);
    }
}
