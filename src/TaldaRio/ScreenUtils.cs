using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// What the screen is like: its shape, whether the device is a tablet, and which resolution of
    /// the art (2D Toolkit platform "1x", "2x" or "4x") suits it.
    /// </summary>
    public static class ScreenUtils
    {
        /// <summary>
        /// Short side, in pixels, from which a device counts as a tablet.
        /// </summary>
        public const int TabletShortSide = 1200;

        private static readonly ScreenAspectRatio[] Ratios =
        {
            ScreenAspectRatio.Ratio9X16, ScreenAspectRatio.Ratio10X16, ScreenAspectRatio.Ratio2X3, ScreenAspectRatio.Ratio3X4,
        };

        private static readonly float[] RatioValues = { 9f / 16f, 10f / 16f, 2f / 3f, 3f / 4f };

        /// <summary>
        /// The shape nearest to an aspect (width / height, either orientation).
        /// </summary>
        public static ScreenAspectRatio GetAspectRatio(float aspect)
        {
            if (aspect > 1f)
            {
                aspect = 1f / aspect;
            }

            int best = 0;
            for (int i = 1; i < RatioValues.Length; i++)
            {
                if (Mathf.Abs(RatioValues[i] - aspect) < Mathf.Abs(RatioValues[best] - aspect))
                {
                    best = i;
                }
            }
            return Ratios[best];
        }

        /// <summary>
        /// A screen nearest to 3:4, like most tablets'.
        /// </summary>
        public static bool IsSquareDevice()
        {
            return GetAspectRatio(ScreenAspect()) == ScreenAspectRatio.Ratio3X4;
        }

        public static bool IsTabletDevice()
        {
            return ShortSide() >= TabletShortSide;
        }

        /// <summary>
        /// The 2D Toolkit platform for the screen's short side: "4x" from 1536 pixels, "2x" from
        /// 640, else "1x".
        /// </summary>
        public static string CurrentScreenTk2dPlatform()
        {
            int shortSide = ShortSide();
            if (shortSide >= 1536)
            {
                return "4x";
            }
            if (shortSide >= 640)
            {
                return "2x";
            }
            return "1x";
        }

        /// <summary>
        /// The folder of the static content server with the images for this screen; it is named
        /// as the 2D Toolkit platforms are.
        /// </summary>
        public static string CurrentScreenStaticResourcesPlatform()
        {
            return CurrentScreenTk2dPlatform();
        }

        /// <summary>
        /// The scale that shows a downloaded loading screen, drawn for this screen's platform, at
        /// the size of the 1x art.
        /// </summary>
        public static float GetLoadingScreenSizeMultiplier()
        {
            switch (CurrentScreenTk2dPlatform())
            {
                case "4x":
                    return 0.25f;
                case "2x":
                    return 0.5f;
                default:
                    return 1f;
            }
        }

        private static int ShortSide()
        {
            return Mathf.Min(Screen.width, Screen.height);
        }

        private static float ScreenAspect()
        {
            return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        }
    }
}
