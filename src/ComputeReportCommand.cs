/*
 * Computes summary statistics comparing surveyed point elevations with a design surface and stores
 * them in a ReportResults on the grade report task. OnStart shows a wait message. OnExecute sets
 * the elevation recompute flag, blanks the last computed design name, updates design elevations
 * and then builds the results. Each point's deviation is its measured z minus a design elevation
 * taken from the second design surface when it is loaded, else from the main one. OnFinish, if the
 * recompute flag is still set, saves the design or alignment name and clears the flag.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

internal class ComputeReportCommand : AsynchronousCommand
{
	private GradeReportTask dataProvider;

	/// <summary>
	/// Cancel is disabled, and OnCancel only returns true.
	/// </summary>
	public override bool IsCancelEnabled => false;

	public ComputeReportCommand(GradeReportTask provider) : base(provider)
	{
		dataProvider = provider;
	}

	protected override bool OnStart()
	{
		UpdateWaitMessageBox(SCS900Strings.Lbl_ComputingReport);
		return true;
	}

	protected override bool OnExecute()
	{
		// While CVMap_NeedUpdateElevation is true, GetDesignElevation samples the surface and
		// writes the value back onto the point instead of reading the stored elevation.
		WorkflowArgsQuickModifier workflowArgsQuickModifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(ComputeCoverageMapArgs));
		workflowArgsQuickModifier.SetBoolValue(MapOptionArgs.CVMap_NeedUpdateElevation, true);
		workflowArgsQuickModifier.SetValue(MapOptionArgs.CVMap_LastComputedDesignName, NLSmartString.Empty);
		SCS900ShapeObjectDB.Instance.UpdateDesignElevations();
		PopulateDataProvider();
		return true;
	}

	protected override bool OnFinish()
	{
		if (MapOptionArgs.CVMap_NeedUpdateElevation.BoolValue)
		{
			SaveDesignElevations();
		}
		return true;
	}

	protected override bool OnCancel()
	{
		return true;
	}

	/// <summary>
	/// Returns a point's design elevation, or MissingValue when neither surface is loaded or the
	/// surface yields no grade there. The second surface takes precedence and is sampled with the
	/// configured offset type and offset; the main surface is sampled without them.
	/// </summary>
	private double GetDesignElevation(IGCPoint point)
	{
		double value = NLConstants.MissingValue;
		if (SCS900ShapeObjectDB.Instance.GetSecondDesignSurface().IsLoaded())
		{
			if (MapOptionArgs.CVMap_NeedUpdateElevation.BoolValue)
			{
				if (SCS900ShapeObjectDB.Instance.GetSecondDesignSurface().GetGradeFromSurface(((INLPointLocation)point).Location, (SurfaceOffsetType)MeasurementSettingWorkflowArgs.SecondSurfaceOffsetType.IntValue, MeasurementSettingWorkflowArgs.SecondSurfaceOffset.DoubleValue, ref value))
				{
					SCS900ShapeObjectDB.Instance.SetDesignElevation(point, value);
				}
			}
			else
			{
				SCS900ShapeObjectDB.Instance.GetDesignElevation(point, ref value);
			}
		}
		else if (SCS900ShapeObjectDB.Instance.GetDesignSurface().IsLoaded())
		{
			if (MapOptionArgs.CVMap_NeedUpdateElevation.BoolValue)
			{
				if (SCS900ShapeObjectDB.Instance.GetDesignSurface().GetGradeFromSurface(((INLPointLocation)point).Location, ref value))
				{
					SCS900ShapeObjectDB.Instance.SetDesignElevation(point, value);
				}
			}
			else
			{
				SCS900ShapeObjectDB.Instance.GetDesignElevation(point, ref value);
			}
		}
		return value;
	}

	/// <summary>
	/// Rebuilds Results from scratch on each call. A point is skipped when either elevation is
	/// missing or, with a second surface loaded, its thickness is missing; a skipped point adds to
	/// no count, sum or list.
	/// </summary>
	private void PopulateDataProvider()
	{
		dataProvider.Results = new ReportResults();
		List<double> deviations = new List<double>();
		double sumAbsDeviation = 0.0;
		double sumDeviation = 0.0;
		foreach (IGCPoint point in SCS900ShapeObjectDB.Instance.GetAllPoints(new NLExtents(), 8u))
		{
			double deviation = NLConstants.MissingValue;
			double designElevation = GetDesignElevation(point);
			if (!NLConstants.IsMissingValue(designElevation) && !NLConstants.IsMissingValue(((INLPointLocation)point).Location.z))
			{
				deviation = ((INLPointLocation)point).Location.z - designElevation;
			}
			if (NLConstants.IsMissingValue(deviation))
			{
				continue;
			}
			double thickness = NLConstants.MissingValue;
			if (SCS900ShapeObjectDB.Instance.GetSecondDesignSurface().IsLoaded())
			{
				SCS900ShapeObjectDB.Instance.GetSecondDesignSurface().GetThicknessToSurface(((INLPointLocation)point).Location, (SurfaceOffsetType)MeasurementSettingWorkflowArgs.SecondSurfaceOffsetType.IntValue, ref thickness);
				if (NLConstants.IsMissingValue(thickness))
				{
					continue;
				}
				// MeanThickness first accumulates absolute thicknesses and is divided by
				// PointCount only after the loop.
				dataProvider.Results.MeanThickness = dataProvider.Results.MeanThickness + Math.Abs(thickness);
			}
			sumAbsDeviation += Math.Abs(deviation);
			sumDeviation += deviation;
			dataProvider.Results.PointCount++;
			// In-tolerance points add only to WithinToleranceCount, while low and high points also
			// track the largest absolute deviation. Any other category still counts in PointCount
			// and the deviation list but in none of the three tallies.
			jobReportTolerance toleranceCategory = AddPointToDBWorkflow.CompareThicknessCutFillToTolerances(deviation);
			if (toleranceCategory == jobReportTolerance.REPORT_IN_TOLERANCE)
			{
				dataProvider.Results.WithinToleranceCount++;
			}
			else if (toleranceCategory == jobReportTolerance.REPORT_BELOW_TOLERANCE)
			{
				dataProvider.Results.MaxLowDeviation = Math.Max(dataProvider.Results.MaxLowDeviation, NLMath.Abs(deviation));
				dataProvider.Results.LowToleranceCount++;
			}
			else if (toleranceCategory == jobReportTolerance.REPORT_ABOVE_TOLERANCE)
			{
				dataProvider.Results.MaxHighDeviation = Math.Max(dataProvider.Results.MaxHighDeviation, NLMath.Abs(deviation));
				dataProvider.Results.HighToleranceCount++;
			}
			deviations.Add(deviation);
		}
		// Values are reset to zero so an empty run reports zeros. The reported offset then comes
		// from the second surface settings, else from the road subgrade settings for a road
		// design, else from the main surface offset.
		dataProvider.Results.WithinTolerancePercent = 0;
		dataProvider.Results.HighTolerancePercent = 0;
		dataProvider.Results.LowTolerancePercent = 0;
		dataProvider.Results.MeanAbsoluteDeviation = 0.0;
		dataProvider.Results.StandardDeviation = 0.0;
		dataProvider.Results.SecondSurfaceOffset = 0.0;
		dataProvider.Results.SecondSurfaceOffsetType = 0;
		if (SCS900ShapeObjectDB.Instance.GetSecondDesignSurface().IsLoaded())
		{
			dataProvider.Results.SecondSurfaceOffset = MeasurementSettingWorkflowArgs.SecondSurfaceOffset.DoubleValue;
			dataProvider.Results.SecondSurfaceOffsetType = MeasurementSettingWorkflowArgs.SecondSurfaceOffsetType.IntValue;
		}
		else if (SCS900ShapeObjectDB.Instance.GetDesignSurface().IsLoaded())
		{
			if (SCS900ShapeObjectDB.Instance.GetDesignSurface().IsRoad())
			{
				dataProvider.Results.SecondSurfaceOffset = StakeoutRoadSettingWorkflowArgs.RoadSubgrade.DoubleValue;
				dataProvider.Results.SecondSurfaceOffsetType = StakeoutRoadSettingWorkflowArgs.RoadOffsetType.IntValue;
			}
			else
			{
				dataProvider.Results.SecondSurfaceOffset = MeasurementSettingWorkflowArgs.SurfaceOffset.DoubleValue;
				dataProvider.Results.SecondSurfaceOffsetType = MeasurementSettingWorkflowArgs.SurfaceOffsetType.IntValue;
			}
		}
		double meanDeviation = 0.0;
		if (dataProvider.Results.PointCount > 0)
		{
			// Example: 7 of 9 points within tolerance gives round(77.78) = 78. Each percentage is
			// rounded separately, so 1, 1 and 1 of 3 points give 33 each, summing to 99.
			dataProvider.Results.WithinTolerancePercent = (int)Math.Round((double)dataProvider.Results.WithinToleranceCount / dataProvider.Results.PointCount * 100.0);
			dataProvider.Results.HighTolerancePercent = (int)Math.Round((double)dataProvider.Results.HighToleranceCount / dataProvider.Results.PointCount * 100.0);
			dataProvider.Results.LowTolerancePercent = (int)Math.Round((double)dataProvider.Results.LowToleranceCount / dataProvider.Results.PointCount * 100.0);
			dataProvider.Results.MeanAbsoluteDeviation = sumAbsDeviation / dataProvider.Results.PointCount;
			dataProvider.Results.MeanThickness = dataProvider.Results.MeanThickness / dataProvider.Results.PointCount;
			meanDeviation = sumDeviation / dataProvider.Results.PointCount;
		}
		// Computes the population standard deviation: squared distances from the mean deviation
		// are summed, divided by PointCount and square-rooted. Example: deviations 0.01 and 0.03
		// have mean 0.02 and a squared sum of 0.0002, giving sqrt(0.0001) = 0.01. With no points,
		// the list is empty and the value stays 0.
		foreach (double item in deviations)
		{
			dataProvider.Results.StandardDeviation += (item - meanDeviation) * (item - meanDeviation);
		}
		if (dataProvider.Results.PointCount > 0)
		{
			dataProvider.Results.StandardDeviation = Math.Sqrt(dataProvider.Results.StandardDeviation / dataProvider.Results.PointCount);
		}
	}

	/// <summary>
	/// Returns early, leaving the recompute flag set, when no main design is loaded or a road
	/// design has no working alignment. Otherwise it stores the alignment name for roads or the
	/// design name otherwise, then clears the flag.
	/// </summary>
	private void SaveDesignElevations()
	{
		if (!SCS900ShapeObjectDB.Instance.GetDesignSurface().IsLoaded())
		{
			return;
		}
		if (SCS900ShapeObjectDB.Instance.GetDesignSurface().IsRoad() && SCS900ShapeObjectDB.Instance.GetWorkingAlignment() == null)
		{
			return;
		}
		WorkflowArgsQuickModifier workflowArgsQuickModifier = WorkflowManager.Instance.CreateWorkflowArgsQuickModifier(typeof(MapOptionArgs));
		workflowArgsQuickModifier.SetValue(MapOptionArgs.CVMap_LastComputedDesignName, SCS900ShapeObjectDB.Instance.GetDesignSurface().IsRoad() ? NLSmartString.FromFixedText(SCS900ShapeObjectDB.Instance.GetWorkingAlignment().Name) : NLSmartString.FromFixedText(SCS900ShapeObjectDB.Instance.GetDesignSurface().GetDesignName()));
		workflowArgsQuickModifier.SetBoolValue(MapOptionArgs.CVMap_NeedUpdateElevation, false);
	}
}

/// <summary>
/// Holds the results filled by PopulateDataProvider. Counts cover only points that were not
/// skipped, and each percentage is a whole number from 0 to 100.
/// </summary>
internal class ReportResults
{
	public int PointCount;

	public int WithinToleranceCount;

	public int WithinTolerancePercent;

	public int HighToleranceCount;

	public int LowToleranceCount;

	public int HighTolerancePercent;

	public int LowTolerancePercent;

	public double MaxHighDeviation;

	public double MaxLowDeviation;

	public double MeanAbsoluteDeviation;

	public double StandardDeviation;

	/// <summary>
	/// Holds a running sum of absolute thickness during the loop and the mean afterwards, and stays
	/// 0 when no second surface is loaded.
	/// </summary>
	public double MeanThickness;

	/// <summary>
	/// Holds the offset and offset type chosen by PopulateDataProvider, or 0 when no design surface
	/// is loaded.
	/// </summary>
	public double SecondSurfaceOffset;

	public int SecondSurfaceOffsetType;
}
