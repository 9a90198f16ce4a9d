/*
 * Wraps a pooled LineRenderer and clears its points when the pool deactivates it or a recommended
 * club is selected. For flight-view lines it also switches the render layer between the starting
 * layer, the HittingView or IsometricView layer, and UI. The renderer is looked up in Awake and
 * OnValidate. The club-selected subscription is added in Awake and removed in OnDestroy.
 */
using Zenlanix.EventSystem;
using Zenlanix.Pooling;
using Zenlanix.Tools;
using System;
using UnityEngine;

namespace Zenlanix.Flight
{
	[RequireComponent(typeof(LineRenderer))]
	public class LineRenderingComponent : MonoBehaviour, IPoolable //sole purpose to reference and clear line renderer data on pool event
	{
		[SerializeField] private LineRenderingType _lineRenderingType;
		private LineRenderer _lineRenderer;
		private const string HittingViewLabelName = "HittingView";
		private const string IsoViewLabelName = "IsometricView";
		[SerializeField] private bool _isActiveShot;
		private int _startingLayer;

		public bool IsActiveShot() => _isActiveShot;

		public Transform GetTransform() => transform;

		#region UNITY CALLS
		private void Awake()
		{
			TryGetComponent(out _lineRenderer);
			EventManager.Instance.GetEvent<OnRecommendedClubSelected>().simpleEvent += DisableLine;

			if (_lineRenderingType == LineRenderingType.FlightViewLine)
			{
				// Only flight-view lines record their starting layer, which SetToVisibleLayer
				// restores later.
				_startingLayer = gameObject.layer;
			}
		}

		private void OnValidate()
		{
			TryGetComponent(out _lineRenderer);
		}

		private void OnDestroy()
		{
			EventManager.Instance.GetEvent<OnRecommendedClubSelected>().simpleEvent -= DisableLine;
		}
		#endregion

		#region PUBLIC METHODS
		private void DisableLine()
		{
			GetLineRenderer();
			// Setting zero positions leaves nothing drawn while the component and its width
			// settings stay in place.
			_lineRenderer.positionCount = 0;
		}

		/// <summary>
		/// Deactivation clears the line first. Objects whose name contains HittingView then keep
		/// their current active state; all others are activated or deactivated to match
		/// isObjectActive.
		/// </summary>
		public void InitializePooledObject(bool isObjectActive)
		{
			if (!isObjectActive)
			{
				DisableLine();
			}

			if (gameObject.name.Contains(HittingViewLabelName))
			{
				return;
			}

			SetGameObjectActive(isObjectActive);
		}

		public void SetGameObjectActive(bool isActive)
		{
			gameObject.SetActive(isActive);
		}

		public LineRenderer GetLineRenderer()
		{
			return _lineRenderer;
		}

		/// <summary>
		/// Sets the width for every line type, but only flight-view lines change layer: HittingView
		/// when generatingReport is true, otherwise IsometricView. A call with just a curve binds
		/// to the one-argument overload below, so no layer change happens.
		/// </summary>
		public void SetWidthCurve(AnimationCurve lineThickness, bool generatingReport = false)
		{
			_lineRenderer.widthCurve = lineThickness;

			if (_lineRenderingType != LineRenderingType.FlightViewLine) { return; }

			gameObject.layer = LayerMask.NameToLayer(generatingReport ? HittingViewLabelName : IsoViewLabelName);
		}

		public void SetWidthCurve(AnimationCurve animationCurve)
		{
			_lineRenderer.widthCurve = animationCurve;
		}

		public void SetToVisibleLayer(bool isVisible)
		{
			if (_lineRenderingType != LineRenderingType.FlightViewLine) { return; }

			// Hiding moves the object to the UI layer; showing restores the layer saved in Awake.
			gameObject.layer = isVisible ? _startingLayer : LayerMask.NameToLayer("UI");
		}
		#endregion
	}
}
