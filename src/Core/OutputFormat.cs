/*
 * Three output formats; Staand comes first, so default(OutputFormat) is Staand.
 */
namespace BeeldKist.Core;

public enum OutputFormat { Staand, Liggend, Vierkant }
