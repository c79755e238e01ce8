using UnityEngine;

namespace RAE.WorldGeneration
{
    // Scatters ruins over the plains of a tile. The caller seeds UnityEngine.Random with the tile
    // so the same tile always comes out the same.
    public class Generator4 : IGenerator
    {
        const float RUINS_CHANCE = 0.03f;

        int tileSize;

        public Generator4(int tileSize = Consts.Map.HEX_TILE_SIZE)
        {
            this.tileSize = tileSize;
        }

        public void Generate(int tileSize, int tileX, int tileY, HexModel[,] hexes)
        {
            // x runs outer and y inner. Each hex takes the next Random.value in this order, so
            // reordering the loops changes which hexes of a seeded tile turn to ruins.
            for (int x = 0; x < tileSize; x++)
            {
                for (int y = 0; y < tileSize; y++)
                {
                    HexModel hex = hexes[x, y];
                    // Random.value is drawn only for non-null plains hexes. Changing the condition
                    // changes which later hexes of a seeded tile get ruins.
                    if (hex != null && hex.terrainType == TerrainType.Plains && Random.value < RUINS_CHANCE)
                    {
                        hex.terrainType = TerrainType.Ruins;
                    }
                }
            }
        }
    }
}
