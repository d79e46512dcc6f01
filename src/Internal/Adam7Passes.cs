namespace ChartDirector.Internal
{
    //
    // The seven passes of the Adam7 interlace method of PNG: the first column and row of each pass,
    // and the distances between its columns and between its rows
    //
    internal static class Adam7Passes
    {
        internal static readonly int[] StartX = { 0, 4, 0, 2, 0, 1, 0 };
        internal static readonly int[] StartY = { 0, 0, 4, 0, 2, 0, 1 };
        internal static readonly int[] StepX = { 8, 8, 4, 4, 2, 2, 1 };
        internal static readonly int[] StepY = { 8, 8, 8, 4, 4, 2, 2 };
    }
}
