namespace BeeldKist.Core;

/// <summary>A stage message: the stage and how far along it is.</summary>
public readonly record struct StageProgress(Stage Stage, double Fraction);
