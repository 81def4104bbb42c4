/*
 * Five stage values; declaration order fixes their underlying numbers, zero to four.
 */
namespace BeeldKist.Core;

public enum Stage { Opname, Ondertitels, Gezicht, Knippen, Video }
