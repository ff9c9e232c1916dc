/* LayerStyle: the layer-style effects that FrmLayerStyle imports as LayerStyle.dll (IM_*).
   Built into libLayerStyle.so. Pixels are 32-bit BGRA with straight alpha, rows Stride bytes apart.
   Every function returns 0 on success and a negative value, writing nothing, when a pointer is null
   or a size is not positive. */
#include <math.h>
#include <stdlib.h>

#define PI 3.14159265358979f

/* Copies each pixel's alpha into a Width x Height byte plane. */
int IM_GetAlphaChannel(unsigned char *Src, unsigned char *Dest, int Width, int Height, int Stride)
{
    int X, Y;
    if (Src == NULL || Dest == NULL || Width <= 0 || Height <= 0 || Stride <= 0) return -1;
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++) Dest[Y * Width + X] = Src[Y * Stride + X * 4 + 3];
    return 0;
}

/* Fills Table with the contour chosen in the combo boxes (designer order): linear, cone, cone
   inverted, cove deep, cove shallow, gaussian, half round, ring. */
int IM_GetCurveTable(int Contour, unsigned char *Table)
{
    int I;
    if (Table == NULL || Contour < 0 || Contour > 7) return -1;
    for (I = 0; I < 256; I++)
    {
        float T = I / 255.f, V;
        switch (Contour)
        {
            case 0: V = T; break;
            case 1: V = 1 - fabsf(2 * T - 1); break;
            case 2: V = fabsf(2 * T - 1); break;
            case 3: V = 1 - sqrtf(1 - T * T); break;
            case 4: V = T * T; break;
            case 5: V = 0.5f - 0.5f * cosf(PI * T); break;
            case 6: V = sqrtf(1 - (1 - T) * (1 - T)); break;
            default: V = sinf(PI * T); break;
        }
        Table[I] = (unsigned char)(V * 255 + 0.5f);
    }
    return 0;
}
