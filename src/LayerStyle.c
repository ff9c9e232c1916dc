/* LayerStyle: the layer-style effects that FrmLayerStyle imports as LayerStyle.dll (IM_*).
   Built into libLayerStyle.so. Pixels are 32-bit BGRA with straight alpha, rows Stride bytes apart.
   Every function returns 0 on success, and a negative value, writing nothing, when a pointer is null,
   a size is not positive or a choice is unknown (-1), or when memory runs out (-2). */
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

/* ---- Blending, shared by every effect ------------------------------------------------------ */

/* A fixed pseudo-random value for a pixel, the same on every run. */
static unsigned int Hash(int X, int Y)
{
    unsigned int H = (unsigned int)X * 374761393u + (unsigned int)Y * 668265263u;
    H = (H ^ (H >> 13)) * 1274126177u;
    return H ^ (H >> 16);
}

static float Random(int X, int Y) { return (Hash(X, Y) & 0xFFFFFF) / 16777216.f; }

static float Clamp(float V) { return V < 0 ? 0 : V > 1 ? 1 : V; }

/* Colours are B, G, R in 0..1; luminosity and saturation as the usual non-separable modes define them. */
static float Lum(const float *C) { return 0.11f * C[0] + 0.59f * C[1] + 0.3f * C[2]; }

static float Sat(const float *C) { return fmaxf(C[0], fmaxf(C[1], C[2])) - fminf(C[0], fminf(C[1], C[2])); }

static void SetLum(float *C, float L)
{
    int I;
    float D = L - Lum(C), N, X;
    for (I = 0; I < 3; I++) C[I] += D;
    L = Lum(C);
    N = fminf(C[0], fminf(C[1], C[2]));
    X = fmaxf(C[0], fmaxf(C[1], C[2]));
    for (I = 0; I < 3; I++)
    {
        if (N < 0) C[I] = L + (C[I] - L) * L / (L - N);
        if (X > 1) C[I] = L + (C[I] - L) * (1 - L) / (X - L);
    }
}

static void SetSat(float *C, float S)
{
    int Max = 0, Min = 0, Mid, I;
    for (I = 1; I < 3; I++)
    {
        if (C[I] > C[Max]) Max = I;
        if (C[I] < C[Min]) Min = I;
    }
    if (C[Max] <= C[Min]) { C[0] = C[1] = C[2] = 0; return; }
    Mid = 3 - Max - Min;
    C[Mid] = (C[Mid] - C[Min]) * S / (C[Max] - C[Min]);
    C[Max] = S;
    C[Min] = 0;
}

static float Burn(float B, float T) { return B >= 1 ? 1 : T <= 0 ? 0 : 1 - fminf(1, (1 - B) / T); }

static float Dodge(float B, float T) { return B <= 0 ? 0 : T >= 1 ? 1 : fminf(1, B / (1 - T)); }

/* One channel of a separable mode: B is the layer below, T the effect's colour on top. */
static float Channel(int BlendOp, float B, float T)
{
    switch (BlendOp)
    {
        case 2: return fminf(B, T);
        case 3: return B * T;
        case 4: return Burn(B, T);
        case 5: return fmaxf(0, B + T - 1);
        case 7: return fmaxf(B, T);
        case 8: return 1 - (1 - B) * (1 - T);
        case 9: return Dodge(B, T);
        case 10: return fminf(1, B + T);
        case 12: return Channel(14, T, B);
        case 13:
            if (T <= 0.5f) return B - (1 - 2 * T) * B * (1 - B);
            return B + (2 * T - 1) * ((B <= 0.25f ? ((16 * B - 12) * B + 4) * B : sqrtf(B)) - B);
        case 14: return T <= 0.5f ? B * 2 * T : Channel(8, B, 2 * T - 1);
        case 15: return T <= 0.5f ? Burn(B, 2 * T) : Dodge(B, 2 * T - 1);
        case 16: return Clamp(B + 2 * T - 1);
        case 17: return T <= 0.5f ? fminf(B, 2 * T) : fmaxf(B, 2 * T - 1);
        case 18: return B + T >= 1 ? 1 : 0;
        case 19: return fabsf(B - T);
        case 20: return B + T - 2 * B * T;
        case 21: return fmaxf(0, B - T);
        case 22: return T <= 0 ? (B <= 0 ? 0 : 1) : fminf(1, B / T);
        default: return T;
    }
}

/* The 27 modes of the blend combo boxes, in the designer's order; dissolve (1) is normal here, its
   pixels picked by Coverage. */
static void Blend(int BlendOp, const float *Below, const float *Top, float *Out)
{
    int I;
    switch (BlendOp)
    {
        case 6: case 11:
            for (I = 0; I < 3; I++) Out[I] = ((Lum(Top) < Lum(Below)) == (BlendOp == 6) ? Top : Below)[I];
            break;
        case 23: case 24:
            for (I = 0; I < 3; I++) Out[I] = BlendOp == 23 ? Top[I] : Below[I];
            SetSat(Out, Sat(BlendOp == 23 ? Below : Top));
            SetLum(Out, Lum(Below));
            break;
        case 25: case 26:
            for (I = 0; I < 3; I++) Out[I] = BlendOp == 25 ? Top[I] : Below[I];
            SetLum(Out, Lum(BlendOp == 25 ? Below : Top));
            break;
        default:
            for (I = 0; I < 3; I++) Out[I] = Channel(BlendOp, Below[I], Top[I]);
    }
}

/* How far an effect of strength Share (0..1) shows at Opacity percent; dissolve shows it whole on a
   fixed pseudo-random Opacity percent of the pixels and not at all on the others. */
static float Coverage(int BlendOp, int Opacity, float Share, int X, int Y)
{
    if (BlendOp == 1) return (int)(Hash(X, Y) % 100) < Opacity ? Share : 0;
    return Share * Opacity / 100.f;
}

/* Moves the pixel P toward Colour blended over it with BlendOp, as far as Opacity (percent) times
   Share (0..1: how much of the pixel is the layer, times the effect's own strength). Alpha is kept. */
static void Mix(unsigned char *P, int BlendOp, int Opacity, float Share, const float *Colour, int X, int Y)
{
    float Below[3], Out[3], Amount = Clamp(Coverage(BlendOp, Opacity, Share, X, Y));
    int I;
    if (Amount <= 0) return;
    for (I = 0; I < 3; I++) Below[I] = P[I] / 255.f;
    Blend(BlendOp, Below, Colour, Out);
    for (I = 0; I < 3; I++) P[I] = (unsigned char)(Clamp(Below[I] + (Out[I] - Below[I]) * Amount) * 255 + 0.5f);
}

static void ToColour(float *Colour, float B, float G, float R)
{
    Colour[0] = B / 255.f;
    Colour[1] = G / 255.f;
    Colour[2] = R / 255.f;
}

#define BAD_IMAGE (Src == NULL || Dest == NULL || Alpha == NULL || Width <= 0 || Height <= 0 || Stride <= 0)

/* Copies the pixel at (X, Y) from Src to Dest (they may be one buffer) and returns it in Dest. */
static unsigned char *Pixel(unsigned char *Src, unsigned char *Dest, int Stride, int X, int Y)
{
    unsigned char *S = Src + Y * Stride + X * 4, *D = Dest + Y * Stride + X * 4;
    if (S != D) { D[0] = S[0]; D[1] = S[1]; D[2] = S[2]; D[3] = S[3]; }
    return D;
}

/* ---- Colour overlay ------------------------------------------------------------------------ */

int IM_FillWithColor(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
                     int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R)
{
    int X, Y;
    float Colour[3];
    if (BAD_IMAGE) return -1;
    ToColour(Colour, Color_B, Color_G, Color_R);
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
            Mix(Pixel(Src, Dest, Stride, X, Y), BlendOp, Opacity, Alpha[Y * Width + X] / 255.f, Colour, X, Y);
    return 0;
}

/* ---- Gradient overlay ------------------------------------------------------------------------ */

typedef struct { float Pos; unsigned char R, G, B, A; } Stop;

/* The presets of the 渐变 combo box, in the designer's order: black to white; black to transparent;
   red to green; purple to orange; blue, red, yellow; blue, yellow, blue; a rainbow transparent at
   both ends. */
static const Stop Stops[] = {
    {0, 0, 0, 0, 255}, {1, 255, 255, 255, 255},
    {0, 0, 0, 0, 255}, {1, 0, 0, 0, 0},
    {0, 255, 0, 0, 255}, {1, 0, 255, 0, 255},
    {0, 128, 0, 128, 255}, {1, 255, 128, 0, 255},
    {0, 0, 0, 255, 255}, {0.5f, 255, 0, 0, 255}, {1, 255, 255, 0, 255},
    {0, 0, 0, 255, 255}, {0.5f, 255, 255, 0, 255}, {1, 0, 0, 255, 255},
    {0, 255, 0, 0, 0}, {0.1f, 255, 0, 0, 255}, {0.25f, 255, 255, 0, 255}, {0.45f, 0, 255, 0, 255},
    {0.6f, 0, 255, 255, 255}, {0.75f, 0, 0, 255, 255}, {0.9f, 255, 0, 255, 255}, {1, 255, 0, 255, 0}};
static const int First[] = {0, 2, 4, 6, 8, 11, 14, 22};

int IM_FillWithGradient(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
                        int BlendOp, int Opacity, float Angle, int Zoom, int Invert, int Dither, int Soften, int GradientStyle, int Color)
{
    int X, Y, I, Left = Width, Right = -1, Top = Height, Bottom = -1;
    float CX, CY, DX, DY, Length, Radius, A = Angle * PI / 180;
    if (BAD_IMAGE || Zoom <= 0 || Color < 0 || Color > 6) return -1;
    /* The gradient spans the layer's bounds, centred on them. */
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
            if (Alpha[Y * Width + X] > 0)
            {
                if (X < Left) Left = X;
                if (X > Right) Right = X;
                if (Y < Top) Top = Y;
                if (Y > Bottom) Bottom = Y;
            }
    if (Right < 0) return 0;
    CX = (Left + Right) / 2.f;
    CY = (Top + Bottom) / 2.f;
    DX = cosf(A);
    DY = -sinf(A);
    Length = fmaxf(0.5f, (fabsf((Right - Left) * DX) + fabsf((Bottom - Top) * DY)) / 2 * Zoom / 100);
    Radius = fmaxf(0.5f, sqrtf((Right - Left) * (Right - Left) + (Bottom - Top) * (Bottom - Top)) / 2 * Zoom / 100);
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
        {
            unsigned char *P = Pixel(Src, Dest, Stride, X, Y);
            float T, F, Colour[3], Strength, Along = (X - CX) * DX + (Y - CY) * DY;
            const Stop *S;
            if (Alpha[Y * Width + X] == 0) continue;
            switch (GradientStyle)
            {
                case 1: T = sqrtf((X - CX) * (X - CX) + (Y - CY) * (Y - CY)) / Radius; break;
                case 2: T = fmodf(atan2f(CY - Y, X - CX) - A + 4 * PI, 2 * PI) / (2 * PI); break;
                case 3: T = fabsf(Along) / Length; break;
                default: T = 0.5f + Along / (2 * Length); break;
            }
            T = Clamp(T);
            if (Invert) T = 1 - T;
            for (I = First[Color]; I < First[Color + 1] - 2 && Stops[I + 1].Pos < T; I++) ;
            S = Stops + I;
            F = Clamp((T - S[0].Pos) / (S[1].Pos - S[0].Pos));
            if (Soften) F = F * F * (3 - 2 * F);
            ToColour(Colour, S[0].B + (S[1].B - S[0].B) * F, S[0].G + (S[1].G - S[0].G) * F, S[0].R + (S[1].R - S[0].R) * F);
            if (Dither)
                for (I = 0; I < 3; I++) Colour[I] = Clamp(Colour[I] + ((int)(Hash(X + I * 7919, Y) % 3) - 1) / 255.f);
            Strength = (S[0].A + (S[1].A - S[0].A) * F) / 255;
            Mix(P, BlendOp, Opacity, Alpha[Y * Width + X] / 255.f * Strength, Colour, X, Y);
        }
    return 0;
}

/* ---- Pattern overlay ------------------------------------------------------------------------- */

/* Tiles the BGRA pattern (its alpha unused: the dialog hands it 24-bit pictures) from the top-left
   corner, each pattern pixel covering Zoom / 100 pixels. */
int IM_FillWithPattern(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
                       int BlendOp, int Opacity, unsigned char *Pattern, int PatternW, int PatternH, int PatternS, int Zoom)
{
    int X, Y;
    if (BAD_IMAGE || Pattern == NULL || PatternW <= 0 || PatternH <= 0 || PatternS <= 0 || Zoom <= 0) return -1;
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
        {
            unsigned char *Q = Pattern + (int)((long long)Y * 100 / Zoom % PatternH) * PatternS + (int)((long long)X * 100 / Zoom % PatternW) * 4;
            float Colour[3];
            ToColour(Colour, Q[0], Q[1], Q[2]);
            Mix(Pixel(Src, Dest, Stride, X, Y), BlendOp, Opacity, Alpha[Y * Width + X] / 255.f, Colour, X, Y);
        }
    return 0;
}

/* ---- Planes: the shape as Width x Height floats (0..255), moved, grown, blurred, measured ------ */

typedef void (*LineFilter)(const float *In, float *Out, int N, int Radius, float *Scratch);

/* Out[I] is the mean of In[I .. I + 2 Radius]. */
static void BoxLine(const float *In, float *Out, int N, int Radius, float *Scratch)
{
    int I;
    float Sum = 0;
    for (I = 0; I <= 2 * Radius; I++) Sum += In[I];
    for (I = 0; I < N; I++)
    {
        Out[I] = Sum / (2 * Radius + 1);
        if (I + 1 < N) Sum += In[I + 2 * Radius + 1] - In[I];
    }
}

/* Out[I] is the largest of In[I .. I + 2 Radius] (van Herk / Gil-Werman: block prefix and suffix maxima). */
static void MaxLine(const float *In, float *Out, int N, int Radius, float *Scratch)
{
    int M = N + 2 * Radius, K = 2 * Radius + 1, I;
    float *Prefix = Scratch, *Suffix = Scratch + M;
    for (I = 0; I < M; I++) Prefix[I] = I % K == 0 ? In[I] : fmaxf(Prefix[I - 1], In[I]);
    for (I = M - 1; I >= 0; I--) Suffix[I] = I % K == K - 1 || I == M - 1 ? In[I] : fmaxf(Suffix[I + 1], In[I]);
    for (I = 0; I < N; I++) Out[I] = fmaxf(Suffix[I], Prefix[I + 2 * Radius]);
}

/* Runs Filter with Radius along every row, then every column; beyond the edges the plane is Outside. */
static int Separable(float *Plane, int Width, int Height, int Radius, float Outside, LineFilter Filter)
{
    int N = Width > Height ? Width : Height, Pass, Lines, Length, L, I, J;
    float *In, *Out, *Scratch;
    if (Radius <= 0) return 0;
    In = malloc(sizeof(float) * (N + 2 * Radius) * 3 + sizeof(float) * N);
    if (In == NULL) return -2;
    Scratch = In + N + 2 * Radius;
    Out = Scratch + 2 * (N + 2 * Radius);
    for (Pass = 0; Pass < 2; Pass++)
    {
        Lines = Pass ? Width : Height;
        Length = Pass ? Height : Width;
        for (L = 0; L < Lines; L++)
        {
            for (I = 0; I < Length + 2 * Radius; I++)
            {
                J = I - Radius;
                In[I] = J < 0 || J >= Length ? Outside : Plane[Pass ? J * Width + L : L * Width + J];
            }
            Filter(In, Out, Length, Radius, Scratch);
            for (J = 0; J < Length; J++) Plane[Pass ? J * Width + L : L * Width + J] = Out[J];
        }
    }
    free(In);
    return 0;
}

/* The layer's shape, or with Invert its outside, moved Distance away from the light at Angle,
   grown by Choke percent of Size and blurred by the rest of Size. NULL when out of memory. */
static float *Shadow(const unsigned char *Alpha, int Width, int Height, float Angle, int Distance, int Choke, int Size, int Invert)
{
    float A = Angle * PI / 180, Outside = Invert ? 255 : 0, *Plane = malloc(sizeof(float) * Width * Height);
    int DX = (int)lroundf(-cosf(A) * Distance), DY = (int)lroundf(sinf(A) * Distance), Grow = Size * Choke / 100, X, Y;
    if (Plane == NULL) return NULL;
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
        {
            int SX = X - DX, SY = Y - DY;
            float V = SX < 0 || SX >= Width || SY < 0 || SY >= Height ? 0 : Alpha[SY * Width + SX];
            Plane[Y * Width + X] = Invert ? 255 - V : V;
        }
    if (Separable(Plane, Width, Height, Grow, Outside, MaxLine) || Separable(Plane, Width, Height, Size - Grow, Outside, BoxLine))
    {
        free(Plane);
        return NULL;
    }
    return Plane;
}

#define FAR 1e20f

/* Felzenszwalb and Huttenlocher's squared distance transform of the N values F into D; V and Z are
   scratch of N and N + 1. */
static void DistanceLine(const float *F, float *D, int N, int *V, float *Z)
{
    int K = 0, Q;
    V[0] = 0;
    Z[0] = -FAR;
    Z[1] = FAR;
    for (Q = 1; Q < N; Q++)
    {
        float S = ((F[Q] + (float)Q * Q) - (F[V[K]] + (float)V[K] * V[K])) / (2.f * Q - 2.f * V[K]);
        while (S <= Z[K])
        {
            K--;
            S = ((F[Q] + (float)Q * Q) - (F[V[K]] + (float)V[K] * V[K])) / (2.f * Q - 2.f * V[K]);
        }
        K++;
        V[K] = Q;
        Z[K] = S;
        Z[K + 1] = FAR;
    }
    for (K = 0, Q = 0; Q < N; Q++)
    {
        while (Z[K + 1] < Q) K++;
        D[Q] = (float)(Q - V[K]) * (Q - V[K]) + F[V[K]];
    }
}

/* The distance from each pixel to the nearest pixel of the shape (Alpha >= 128), or with ToOutside
   to the nearest pixel out of it; beyond the edges is out of the shape. NULL when out of memory. */
static float *Distance(const unsigned char *Alpha, int Width, int Height, int ToOutside)
{
    int W = Width + 2, H = Height + 2, N = W > H ? W : H, X, Y, Pass;
    float *Grid = malloc(sizeof(float) * (W * H + 3 * N + 1)), *F = Grid + W * H, *D = F + N, *Z = D + N, *Out;
    int *V = malloc(sizeof(int) * N);
    Out = malloc(sizeof(float) * Width * Height);
    if (Grid == NULL || V == NULL || Out == NULL) { free(Grid); free(V); free(Out); return NULL; }
    for (Y = 0; Y < H; Y++)
        for (X = 0; X < W; X++)
        {
            int Shape = X > 0 && X <= Width && Y > 0 && Y <= Height && Alpha[(Y - 1) * Width + X - 1] >= 128;
            Grid[Y * W + X] = Shape != ToOutside ? 0 : FAR;
        }
    for (Pass = 0; Pass < 2; Pass++)
    {
        int Lines = Pass ? H : W, Length = Pass ? W : H, L, I;
        for (L = 0; L < Lines; L++)
        {
            for (I = 0; I < Length; I++) F[I] = Grid[Pass ? L * W + I : I * W + L];
            DistanceLine(F, D, Length, V, Z);
            for (I = 0; I < Length; I++) Grid[Pass ? L * W + I : I * W + L] = D[I];
        }
    }
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++) Out[Y * Width + X] = sqrtf(Grid[(Y + 1) * W + X + 1]);
    free(Grid);
    free(V);
    return Out;
}

/* An effect's strength at a pixel: V (0..255) through the contour, less up to Noise percent at random. */
static float Strength(const unsigned char *Contour, float V, int Noise, int X, int Y)
{
    return Contour[(int)(Clamp(V / 255) * 255 + 0.5f)] / 255.f * (1 - Noise / 100.f * Random(X, Y));
}

/* Lays Colour with coverage T (0..1) under the pixel (Below) or over it, in straight alpha. */
static void Composite(unsigned char *P, float T, const float *Colour, int Below)
{
    float A = P[3] / 255.f, Out = A + T * (1 - A);
    int I;
    if (T <= 0 || Out <= 0) return;
    for (I = 0; I < 3; I++)
    {
        float Mine = P[I] / 255.f * A, Its = Colour[I] * T;
        P[I] = (unsigned char)(Clamp((Below ? Mine + Its * (1 - A) : Its + Mine * (1 - T)) / Out) * 255 + 0.5f);
    }
    P[3] = (unsigned char)(Out * 255 + 0.5f);
}

/* ---- Drop shadow, inner shadow, satin -------------------------------------------------------- */

/* The shape (Inner: its outside) moved away from the light, grown, blurred, through the contour:
   drawn under the layer for a drop shadow, blended into the layer for an inner shadow. */
static int Shadows(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
                   int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, float Angle, int Distance, int Choke, int Size, int Noise, unsigned char *Contour, int Inner)
{
    int X, Y;
    float Colour[3], *Plane;
    if (BAD_IMAGE || Contour == NULL) return -1;
    if ((Plane = Shadow(Alpha, Width, Height, Angle, Distance, Choke, Size, Inner)) == NULL) return -2;
    ToColour(Colour, Color_B, Color_G, Color_R);
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
        {
            unsigned char *P = Pixel(Src, Dest, Stride, X, Y);
            float S = Strength(Contour, Plane[Y * Width + X], Noise, X, Y);
            if (Inner) Mix(P, BlendOp, Opacity, Alpha[Y * Width + X] / 255.f * S, Colour, X, Y);
            else Composite(P, Coverage(BlendOp, Opacity, S, X, Y), Colour, 1);
        }
    free(Plane);
    return 0;
}

int IM_DropShadow(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
                  int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, float Angle, int Distance, int Choke, int Size, int Noise, unsigned char *Contour)
{
    return Shadows(Src, Dest, Alpha, Width, Height, Stride, BlendOp, Opacity, Color_B, Color_G, Color_R, Angle, Distance, Choke, Size, Noise, Contour, 0);
}

/* A shadow along the inner edges on the side toward the light. */
int IM_InnerShadow(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
                   int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, float Angle, int Distance, int Choke, int Size, int Noise, unsigned char *Contour)
{
    return Shadows(Src, Dest, Alpha, Width, Height, Stride, BlendOp, Opacity, Color_B, Color_G, Color_R, Angle, Distance, Choke, Size, Noise, Contour, 1);
}

/* Satin: where two blurred copies of the shape, moved Distance apart both ways along Angle, differ. */
int IM_Gloss(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
             int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, float Angle, int Distance, int Size, int Invert, unsigned char *Contour)
{
    int X, Y;
    float Colour[3], *One, *Other;
    if (BAD_IMAGE || Contour == NULL) return -1;
    One = Shadow(Alpha, Width, Height, Angle, Distance, 0, Size, 0);
    Other = Shadow(Alpha, Width, Height, Angle + 180, Distance, 0, Size, 0);
    if (One == NULL || Other == NULL) { free(One); free(Other); return -2; }
    ToColour(Colour, Color_B, Color_G, Color_R);
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
        {
            float S = Strength(Contour, fabsf(One[Y * Width + X] - Other[Y * Width + X]), 0, X, Y);
            Mix(Pixel(Src, Dest, Stride, X, Y), BlendOp, Opacity, Alpha[Y * Width + X] / 255.f * (Invert ? 1 - S : S), Colour, X, Y);
        }
    free(One);
    free(Other);
    return 0;
}

/* ---- Stroke ---------------------------------------------------------------------------------- */

/* A band Size wide along the shape's edge: Position 0 outside, 1 inside (Edge 1: around the pixels
   farthest from the edge instead), 2 centred on the edge; Soften blurs it, Contour maps it. */
int IM_Stroke(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
              int BlendOp, int Opacity, int Color_B, int Color_G, int Color_R, int Size, int Position, int Soften, int Edge, int Noise, unsigned char *Contour)
{
    int X, Y, I, Count = Width * Height;
    float Colour[3], *ToShape, *ToOutside, Farthest = 0, Half = Size / 2.f;
    if (BAD_IMAGE || Contour == NULL) return -1;
    ToShape = Distance(Alpha, Width, Height, 0);
    ToOutside = Distance(Alpha, Width, Height, 1);
    if (ToShape == NULL || ToOutside == NULL) { free(ToShape); free(ToOutside); return -2; }
    for (I = 0; I < Count; I++) Farthest = fmaxf(Farthest, ToOutside[I]);
    /* ToShape becomes the band's coverage, 0..255. */
    for (I = 0; I < Count; I++)
    {
        float In = ToOutside[I], Out = ToShape[I], Band;
        if (Position == 0) Band = In > 0 ? 0 : Size + 1 - Out;
        else if (Position == 2) Band = Half + 1 - (Out > 0 ? Out : In);
        else if (In == 0) Band = 0;
        else Band = Edge == 0 ? Size + 1 - In : In - (Farthest - Size);
        ToShape[I] = Clamp(Band) * 255;
    }
    if (Separable(ToShape, Width, Height, Soften, 0, BoxLine)) { free(ToShape); free(ToOutside); return -2; }
    ToColour(Colour, Color_B, Color_G, Color_R);
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
        {
            unsigned char *P = Pixel(Src, Dest, Stride, X, Y);
            float S = Strength(Contour, ToShape[Y * Width + X], Noise, X, Y), Layer = Alpha[Y * Width + X] / 255.f;
            Mix(P, BlendOp, Opacity, Layer * S, Colour, X, Y);
            Composite(P, Coverage(BlendOp, Opacity, S, X, Y) * (1 - Layer), Colour, 0);
        }
    free(ToShape);
    free(ToOutside);
    return 0;
}

/* ---- Bevel and emboss ------------------------------------------------------------------------ */

/* The shape as a height field rising over BevelHeight pixels from its edge to a flat top, softened,
   steepened by Depth percent, lit from LightAngle at LightElevation degrees: slopes facing the light
   take the highlight, slopes facing away the shadow, flat parts stay as they are. */
int IM_BevelAndEmboss(unsigned char *Src, unsigned char *Dest, unsigned char *Alpha, int Width, int Height, int Stride,
                      int BevelHeight, int SoftenSize, float LightAngle, float LightElevation, int Depth,
                      int BM_HighLight, int Opacity_HighLight, int HighLightB, int HighLightG, int HighLightR,
                      int BM_Shadow, int Opacity_Shadow, int ShadowB, int ShadowG, int ShadowR)
{
    int X, Y, I;
    float HighLight[3], Dark[3], *Field, A = LightAngle * PI / 180, E = LightElevation * PI / 180;
    float LX = cosf(E) * cosf(A), LY = -cosf(E) * sinf(A), Flat = sinf(E);
    if (BAD_IMAGE || BevelHeight <= 0) return -1;
    if ((Field = Distance(Alpha, Width, Height, 1)) == NULL) return -2;
    for (I = 0; I < Width * Height; I++) Field[I] = fminf(Field[I], BevelHeight) * Depth / 100;
    if (Separable(Field, Width, Height, SoftenSize, 0, BoxLine)) { free(Field); return -2; }
    ToColour(HighLight, HighLightB, HighLightG, HighLightR);
    ToColour(Dark, ShadowB, ShadowG, ShadowR);
    for (Y = 0; Y < Height; Y++)
        for (X = 0; X < Width; X++)
        {
            unsigned char *P = Pixel(Src, Dest, Stride, X, Y);
            float GX = (Field[Y * Width + (X + 1 < Width ? X + 1 : X)] - Field[Y * Width + (X > 0 ? X - 1 : X)]) / 2;
            float GY = (Field[(Y + 1 < Height ? Y + 1 : Y) * Width + X] - Field[(Y > 0 ? Y - 1 : Y) * Width + X]) / 2;
            float Light = (-GX * LX - GY * LY + Flat) / sqrtf(GX * GX + GY * GY + 1), Layer = Alpha[Y * Width + X] / 255.f;
            if (Light > Flat + 1e-6f) Mix(P, BM_HighLight, Opacity_HighLight, Layer * (Light - Flat) / (1 - Flat), HighLight, X, Y);
            else if (Light < Flat - 1e-6f) Mix(P, BM_Shadow, Opacity_Shadow, Layer * (Flat - Light) / (1 + Flat), Dark, X, Y);
        }
    free(Field);
    return 0;
}
