/*
 * Converts points between world space, the screen and a RectTransform's world-space rectangle, and
 * sets anchors, pivots and sizes from presets. Each conversion first turns a point into a fraction
 * of the screen by dividing it by (width, height, 1). GetPointByNormalizedPoint then places that
 * fraction inside the rectangle from GetActualRect. GetActualRect is also what SetActualRect and
 * the four edge setters read, change and write back. Every anchor preset goes through
 * SetAnchorMinMax, which also moves the pivot to the anchor midpoint.
 */
using System.Diagnostics;

using UnityEngine;

using Debug = UnityEngine.Debug;

namespace GameCore
{
	public enum AnchorPresets
	{
		TopLeft, TopCenter, TopRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		BottomLeft, BottomCenter, BottomRight,
		StretchHorizontalTop, StretchHorizontalMiddle, StretchHorizontalBottom,
		StretchVerticalLeft, StretchVerticalCenter, StretchVerticalRight,
		StretchAll,
	}

	/// <summary>
	/// Left then right, middle row then bottom row; SetPivot relies on this order.
	/// </summary>
	public enum PivotPresets
	{
		/// <summary>
		/// SetPivot takes x from the value modulo 2, and y from whether the value comes before
		/// BottomLeft; for example, BottomLeft (2) gives (0, 0).
		/// </summary>
		MiddleLeft, MiddleRight,
		BottomLeft, BottomRight,
	}

	public static class RectTransformExtensions
	{
		/// <summary>
		/// Only the center is mapped into the rectangle; the extents stay as given in world units.
		/// </summary>
		public static Bounds WorldToUIBounds(this RectTransform rectTsm, Camera worldCam, Bounds worldBounds)
		{
			var rate = new Vector3(Screen.width, Screen.height, 1);

			var bounds = worldBounds;
			var centerRate = worldCam.WorldToScreenPoint(bounds.center).Divide(rate);
			bounds.center = rectTsm.GetActualRect().GetPointByNormalizedPoint(centerRate);
			return bounds;
		}

		public static Vector3 WorldToUIPosition(this RectTransform rectTsm, Camera worldCam, Vector3 worldPosition)
		{
			var rate = new Vector3(Screen.width, Screen.height, 1);
			// A point at screen (960, 270) on a 1920x1080 screen gives the fraction (0.5, 0.25).
			var posRate = worldCam.WorldToScreenPoint(worldPosition).Divide(rate);
			Vector3 uiPos = rectTsm.GetActualRect().GetPointByNormalizedPoint(posRate);
			// The z from the mapping is replaced by the RectTransform's own z, so the point lies
			// in its plane.
			uiPos.z = rectTsm.position.z;
			return uiPos;
		}

		public static Vector3 ScreenToUIPosition(this RectTransform rectTsm, Vector3 screenPos)
		{
			var rate = new Vector3(Screen.width, Screen.height, 1);
			var posRate = screenPos.Divide(rate);
			return rectTsm.GetActualRect().GetPointByNormalizedPoint(posRate);
		}

		public static Vector2 GetPointByNormalizedPoint(this Rect rect, Vector2 normalizedPoint)
		{
			// Example: a rect at (100, 50) of size (200, 100) and the point (0.5, 0.25) give (200,
			// 75); values outside 0 to 1 land outside the rect.
			return rect.position + rect.size * normalizedPoint;
		}

		// 取得layer視野
		public static Rect GetScreenRect(this RectTransform tsm, Camera cam)
		{
			var rect = tsm.GetActualRect();
			// Both corners are world points, so the result is in cam's screen pixels, and the z of
			// each screen point is dropped.
			rect.min = cam.WorldToScreenPoint(rect.min);
			rect.max = cam.WorldToScreenPoint(rect.max);
			return rect;
		}

		/// <summary>
		/// 取得RectTransform的 worldRect矩形資料
		/// </summary>
		public static Rect GetActualRect(this RectTransform tsm)
		{
			return new Rect()
			{
				min = tsm.GetActualRectMin(),
				max = tsm.GetActualRectMax()
			};
		}

		/// <summary>
		/// 取得RectTransform的 worldRect矩形資料.min
		/// </summary>
		public static Vector2 GetActualRectMin(this RectTransform tsm)
		{
			return tsm.TransformPoint(tsm.rect.min);
		}

		/// <summary>
		/// 取得RectTransform的 worldRect矩形資料.max
		/// </summary>
		public static Vector2 GetActualRectMax(this RectTransform tsm)
		{
			return tsm.TransformPoint(tsm.rect.max);
		}

		/// <summary>
		/// 設置單位 現實通用座標
		/// </summary>
		public static void SetActualRect(this RectTransform tsm, Rect r)
		{
			var rect = tsm.GetActualRect();
			var posOffset = r.position - rect.position;
			var sizeOffset = r.size - rect.size;
			// The pivot sits at position, so it must move by the edge shift plus its share of the
			// growth. For example, a 100x100 rect at (0, 0) with pivot (0.5, 0.5) and a target of
			// 200x100 at (10, 0) moves by (60, 0). That puts the pivot at x 110, the middle of 10
			// to 210.
			tsm.position += (Vector3)(posOffset + tsm.pivot * sizeOffset);
			// The resize comes after the move and keeps the pivot where it was placed, so the rect
			// then spans r.
			tsm.SetActualSize(r.size);
		}
		public static void SetActualSize(this RectTransform tsm, Vector2 v)
		{
			// The world size is brought into local units, so scale on the transform does not
			// change the resulting world size.
			v = tsm.InverseTransformVector(v);
			tsm.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, v.x);
			tsm.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, v.y);
		}

		/// <summary>
		/// Each edge setter reads the world rect, changes one edge and writes the result back
		/// through SetActualRect.
		/// </summary>
		public static void SetActualRectLeft(this RectTransform tsm, float v)
		{
			tsm.SetActualRect(tsm.GetActualRect().SetLeft(v));
		}
		public static void SetActualRectRight(this RectTransform tsm, float v)
		{
			tsm.SetActualRect(tsm.GetActualRect().SetRight(v));
		}
		public static void SetActualRectBottom(this RectTransform tsm, float v)
		{
			tsm.SetActualRect(tsm.GetActualRect().SetBottom(v));
		}
		public static void SetActualRectTop(this RectTransform tsm, float v)
		{
			tsm.SetActualRect(tsm.GetActualRect().SetTop(v));
		}

		public static RectTransform SetAnchor(this RectTransform source, AnchorPresets align, float offsetX = 0, float offsetY = 0)
		{
			switch (align)
			{
				case (AnchorPresets.TopLeft): { source.SetAnchorMinMax(0, 1, 0, 1); break; }
				case (AnchorPresets.TopCenter): { source.SetAnchorMinMax(0.5f, 1, 0.5f, 1); break; }
				case (AnchorPresets.TopRight): { source.SetAnchorMinMax(1, 1, 1, 1); break; }

				case (AnchorPresets.MiddleLeft): { source.SetAnchorMinMax(0, 0.5f, 0, 0.5f); break; }
				case (AnchorPresets.MiddleCenter): { source.SetAnchorMinMax(0.5f, 0.5f, 0.5f, 0.5f); break; }
				case (AnchorPresets.MiddleRight): { source.SetAnchorMinMax(1, 0.5f, 1, 0.5f); break; }

				case (AnchorPresets.BottomLeft): { source.SetAnchorMinMax(0, 0, 0, 0); break; }
				case (AnchorPresets.BottomCenter): { source.SetAnchorMinMax(0.5f, 0, 0.5f, 0); break; }
				case (AnchorPresets.BottomRight): { source.SetAnchorMinMax(1, 0, 1, 0); break; }


				// Stretch presets zero sizeDelta on the stretched axis so the element spans the
				// anchors exactly; the other axis keeps its size.
				case (AnchorPresets.StretchHorizontalTop): { source.SetAnchorMinMax(0, 1, 1, 1); source.sizeDelta = source.sizeDelta.SetX(0); break; }
				case (AnchorPresets.StretchHorizontalMiddle): { source.SetAnchorMinMax(0, .5f, 1, .5f); source.sizeDelta = source.sizeDelta.SetX(0); break; }
				case (AnchorPresets.StretchHorizontalBottom): { source.SetAnchorMinMax(0, 0, 1, 0); source.sizeDelta = source.sizeDelta.SetX(0); break; }

				case (AnchorPresets.StretchVerticalLeft): { source.SetAnchorMinMax(0, 0, 0, 1); source.sizeDelta = source.sizeDelta.SetY(0); break; }
				case (AnchorPresets.StretchVerticalCenter): { source.SetAnchorMinMax(.5f, 0, .5f, 1); source.sizeDelta = source.sizeDelta.SetY(0); break; }
				case (AnchorPresets.StretchVerticalRight): { source.SetAnchorMinMax(1, 0, 1, 1); source.sizeDelta = source.sizeDelta.SetY(0); break; }

				case (AnchorPresets.StretchAll): { source.SetAnchorMinMax(0, 0, 1, 1); source.sizeDelta = Vector2.zero; break; }
			}
			// This runs after the switch for every value, including one that no case matches, so
			// with default offsets the element sits on its anchor.
			source.anchoredPosition = new Vector2(offsetX, offsetY);
			return source;
		}

		/// <summary>
		/// Example: MiddleRight gives pivot (1, 0.5).
		/// </summary>
		public static RectTransform SetPivot(this RectTransform source, PivotPresets preset)
		{
			source.pivot = new Vector2((int)preset % 2, preset < PivotPresets.BottomLeft ? 0.5f : 0);
			return source;
		}

		/// <summary>
		/// Sets the size in local units along both axes, whatever the anchors.
		/// </summary>
		public static RectTransform SetSize(this RectTransform source, float width, float height)
		{
			source.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			source.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
			return source;
		}

		private static RectTransform SetAnchorMinMax(this RectTransform source, float minX, float minY, float maxX, float maxY)
		{
			source.anchorMin = new Vector2(minX, minY);
			source.anchorMax = new Vector2(maxX, maxY);
			// Example: StretchHorizontalTop's anchors (0, 1) to (1, 1) give pivot (0.5, 1).
			source.pivot = new Vector2((minX + maxX) / 2, (minY + maxY) / 2);
			return source;
		}
	}
}
