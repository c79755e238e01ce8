namespace RAE.WorldGeneration
{
    // Decorates a freshly made tile of hexes in place
    public interface IGenerator
    {
        void Generate(int tileSize, int tileX, int tileY, HexModel[,] hexes);
    }
}
