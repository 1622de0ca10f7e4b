/*
 * Identifies a product kind; none is 0, so a default-initialized value reads as none.
 */
namespace Aid.AgriBusGTools
{
    public enum AgriBusProduct
    {
        none = 0,
        g2, // G-Tools
        gminir, //GMini
    }
}
