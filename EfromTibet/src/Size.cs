/*
 * Plain integer width and height pair, filled from texture pixel dimensions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace EfromTibet
{
    public struct Size
    {
        public int Height, Width;
    }


}
