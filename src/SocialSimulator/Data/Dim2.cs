namespace SocialSimulator.Data
{
    /// <summary>
    /// A cell of a plot's grid: column x and row z. (-1, -1) means not found.
    /// </summary>
    public struct Dim2
    {
        public int x;
        public int z;

        public Dim2(int _x, int _z)
        {
            x = _x;
            z = _z;
        }
    }
}
