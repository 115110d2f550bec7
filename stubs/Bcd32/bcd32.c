/*
 * Stand-in for BCD32.dll, the Windows 2D symbol encoder that the symbol classes in
 * 002_TELRIVIA/src/TELRIVIA/Designer/Drawing call (QR_Encode, DATA_Encode, PDF_Encode, MAXI_Encode,
 * CC_Encode). Mapped in for Mono by the dllmap in 002_TELRIVIA/MLComponent.dll.config.
 * Each entry encodes with Debian's libzint and writes the symbol size (modules x cell pixels, no quiet
 * zone) into RSIZE, returning 0, or nonzero when libzint refuses the data. It paints nothing: the
 * device context that Mono hands over is only a placeholder. QR Model 1 and Security QR, which
 * libzint cannot encode, give failure.
 * Build: gcc -shared -fPIC -o libBcd32.so bcd32.c -lzint
 */
#include <stdio.h>
#include <string.h>
#include <zint.h>

/* The structures as the symbol classes declare them (sequential, natural alignment). */
typedef struct { short width, height; } RSIZE;

typedef struct {
    short Ecc, Rmd, Cel, Did, Didt, Parity, Md, InputMode, Modle;
    unsigned char *dtp;
    short len, SQRMode;
    unsigned char EncryptionKey[16];
    unsigned char *Encryption_dtp;
    short Encryption_dt_len;
} QRS;

typedef struct {
    short Fid, Ecc, Hcel, Pcel, Celc, Cell, Mirr, Gcel, GS1Enable;
    unsigned char *dtp;
    short len;
} DTCS;

typedef struct {
    short Minm, Minp, Ecc, Dcw, Smw, Cds;
    unsigned char *dtp;
    short len, Micro, Binary;
} PDFS;

typedef struct {
    short Symnum, Numsym, Md;
    unsigned char *Pcode;
    short Class, Ccode;
    unsigned char *dtp;
    short len;
} MAXI;

typedef struct {
    short Type, Minb, Height;
    unsigned char *dtp;
    short dt_len, Segment;
} CCS;

#define GS1_BUF_SIZE 16384

/* Digits of the AI that starts at p, by its first two digits (GS1 General Specifications). */
static int gs1_ai_length(const unsigned char *p)
{
    int n = (p[0] - '0') * 10 + (p[1] - '0');
    if ((n >= 23 && n <= 25) || (n >= 40 && n <= 42) || n == 71) return 3;
    if ((n >= 31 && n <= 36) || n == 39 || n == 43 || n == 70 || n == 72 || (n >= 80 && n <= 82)) return 4;
    return 2;
}

/* Data length of the AIs with a predefined length, 0 for a variable length ended by GS. */
static int gs1_data_length(const unsigned char *p)
{
    int n = (p[0] - '0') * 10 + (p[1] - '0');
    if (n == 0) return 18;
    if (n >= 1 && n <= 3) return 14;
    if (n == 4) return 16;
    if (n >= 11 && n <= 19) return 6;
    if (n == 20) return 2;
    if (n >= 31 && n <= 36) return 6;
    if (n == 41) return 13;
    return 0;
}

/* Raw GS1 element strings (AI and data run together; GS or ESC '1' as FNC1) become libzint's
   bracketed form "[01]...". Data already bracketed or in parentheses is kept. Reads up to a NUL.
   Returns the input mode for libzint, or -1 when the data is no element string. */
static int gs1_bracket(const unsigned char *in, int len, char *out)
{
    int i = 0, o = 0;
    if (len > 0 && (in[0] == '[' || in[0] == '(')) {
        if (len >= GS1_BUF_SIZE) return -1;
        memcpy(out, in, len);
        out[len] = 0;
        return in[0] == '(' ? (GS1_MODE | GS1PARENS_MODE) : GS1_MODE;
    }
    while (i < len && in[i] != 0) {
        int ai, fixed, n = 0;
        if (in[i] == 0x1D) { i++; continue; }
        if (in[i] == 0x1B && i + 1 < len && in[i + 1] == '1') { i += 2; continue; }
        if (i + 2 > len || in[i] < '0' || in[i] > '9' || in[i + 1] < '0' || in[i + 1] > '9') return -1;
        ai = gs1_ai_length(in + i);
        fixed = gs1_data_length(in + i);
        if (i + ai > len || o + ai + 2 >= GS1_BUF_SIZE) return -1;
        out[o++] = '[';
        memcpy(out + o, in + i, ai);
        o += ai;
        out[o++] = ']';
        i += ai;
        while (i < len && in[i] != 0 && in[i] != 0x1D && in[i] != 0x1B && (fixed == 0 || n < fixed)) {
            if (o + 1 >= GS1_BUF_SIZE) return -1;
            out[o++] = in[i++];
            n++;
        }
    }
    out[o] = 0;
    return o > 0 ? GS1_MODE : -1;
}

/* Encodes, writes modules x cell pixels (plus margin modules on each side) into rs and frees the
   symbol. Warnings count as success; errors give 1. */
static short encode(struct zint_symbol *sym, const unsigned char *data, int len, int cx, int cy, int margin, RSIZE *rs)
{
    int ret = ZBarcode_Encode(sym, data, len);
    if (ret < ZINT_ERROR) {
        rs->width = (short)((sym->width + 2 * margin) * cx);
        /* Linear symbols: their height in modules, which holds the bar height that was asked for. */
        float rows = (sym->input_mode & HEIGHTPERROW_MODE) ? sym->height : sym->rows;
        rs->height = (short)((rows + 2 * margin) * cy + 0.5f);
    }
    ZBarcode_Delete(sym);
    return ret < ZINT_ERROR ? 0 : 1;
}

short QR_Encode(void *hdc, QRS *qr, RSIZE *rs)
{
    static const int symbologies[] = { 0, 0, BARCODE_QRCODE, BARCODE_MICROQR, BARCODE_QRCODE, BARCODE_RMQR };
    char gs1[GS1_BUF_SIZE];
    struct zint_symbol *sym;
    const unsigned char *data = qr->dtp;
    int len = qr->len;

    /* Model 1 and Security QR: libzint has no encoder for them. */
    if (qr->Modle < 2 || qr->Modle > 5 || qr->SQRMode != 0) return 1;
    sym = ZBarcode_Create();
    sym->symbology = symbologies[qr->Modle];
    sym->option_1 = qr->Ecc + 1;                /* Ecc 0..3 = L, M, Q, H; libzint's 1..4 */
    if (qr->Modle == 4) {
        sym->input_mode = gs1_bracket(qr->dtp, qr->len, gs1);
        if (sym->input_mode < 0) { ZBarcode_Delete(sym); return 1; }
        data = (const unsigned char *)gs1;
        len = (int)strlen(gs1);
    }
    return encode(sym, data, len, qr->Cel, qr->Cel, 0, rs);
}

short DATA_Encode(void *hdc, DTCS *dtc, RSIZE *rs)
{
    /* ECC 200 sizes (rows x columns) in libzint's order of option_2, 1..30. */
    static const short rows[] = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 32, 36, 40, 44, 48, 52, 64, 72, 80, 88, 96,
        104, 120, 132, 144, 8, 8, 12, 12, 16, 16 };
    static const short cols[] = { 10, 12, 14, 16, 18, 20, 22, 24, 26, 32, 36, 40, 44, 48, 52, 64, 72, 80, 88, 96,
        104, 120, 132, 144, 18, 32, 26, 36, 36, 48 };
    char gs1[GS1_BUF_SIZE];
    struct zint_symbol *sym = ZBarcode_Create();
    const unsigned char *data = dtc->dtp;
    int len = dtc->len, i;

    sym->symbology = BARCODE_DATAMATRIX;
    if (dtc->Celc > 0 && dtc->Cell > 0) {
        for (i = 0; i < 30 && (rows[i] != dtc->Cell || cols[i] != dtc->Celc); i++) ;
        if (i == 30) { ZBarcode_Delete(sym); return 1; }
        sym->option_2 = i + 1;
    }
    if (dtc->GS1Enable) {
        sym->input_mode = gs1_bracket(dtc->dtp, dtc->len, gs1);
        if (sym->input_mode < 0) { ZBarcode_Delete(sym); return 1; }
        data = (const unsigned char *)gs1;
        len = (int)strlen(gs1);
    }
    /* Gcel 1 asks for the margin (the quiet zone of one module). */
    return encode(sym, data, len, dtc->Hcel, dtc->Pcel, dtc->Gcel ? 1 : 0, rs);
}

short PDF_Encode(void *hdc, PDFS *pdf, RSIZE *rs)
{
    struct zint_symbol *sym = ZBarcode_Create();

    if (pdf->Micro) {
        sym->symbology = BARCODE_MICROPDF417;
    } else {
        sym->symbology = pdf->Cds ? BARCODE_PDF417COMP : BARCODE_PDF417;
        sym->option_1 = pdf->Ecc;               /* security level 0..8 */
        sym->option_3 = pdf->Smw;               /* rows, 0 = auto */
    }
    sym->option_2 = pdf->Dcw;                   /* data columns, 0 = auto */
    return encode(sym, pdf->dtp, pdf->len, pdf->Minm, pdf->Minp, 0, rs);
}

short MAXI_Encode(void *hdc, MAXI *maxi, RSIZE *rs)
{
    struct zint_symbol *sym = ZBarcode_Create();

    sym->symbology = BARCODE_MAXICODE;
    sym->option_1 = maxi->Md;
    if (maxi->Md == 2 || maxi->Md == 3) {
        /* The postcode comes without a length: up to a NUL, at most 9 bytes. */
        int n = 0;
        while (n < 9 && maxi->Pcode[n] != 0) n++;
        snprintf(sym->primary, sizeof(sym->primary), "%.*s%03d%03d", n, (const char *)maxi->Pcode, maxi->Ccode, maxi->Class);
    }
    /* The structure carries no cell size: one pixel a module. */
    return encode(sym, maxi->dtp, maxi->len, 1, 1, 0, rs);
}

short CC_Encode(void *hdc, CCS *cc, RSIZE *rs)
{
    /* By Type 1..12: the linear symbol alone, and with its composite component. */
    static const int linear[] = { 0, BARCODE_DBAR_OMN, BARCODE_DBAR_OMN, BARCODE_DBAR_STK, BARCODE_DBAR_OMNSTK,
        BARCODE_DBAR_LTD, BARCODE_DBAR_EXP, BARCODE_UPCA, BARCODE_UPCE, BARCODE_EANX, BARCODE_EANX,
        BARCODE_GS1_128, BARCODE_GS1_128 };
    static const int composite[] = { 0, BARCODE_DBAR_OMN_CC, BARCODE_DBAR_OMN_CC, BARCODE_DBAR_STK_CC,
        BARCODE_DBAR_OMNSTK_CC, BARCODE_DBAR_LTD_CC, BARCODE_DBAR_EXP_CC, BARCODE_UPCA_CC, BARCODE_UPCE_CC,
        BARCODE_EANX_CC, BARCODE_EANX_CC, BARCODE_GS1_128_CC, BARCODE_GS1_128_CC };
    char gs1[GS1_BUF_SIZE], primary[GS1_BUF_SIZE];
    struct zint_symbol *sym;
    const unsigned char *bar = memchr(cc->dtp, '|', cc->dt_len);
    int nLinear = bar ? (int)(bar - cc->dtp) : cc->dt_len;
    int isGS1Linear = cc->Type == 6 || cc->Type == 11 || cc->Type == 12;
    int mode = 0;

    if (cc->Type < 1 || cc->Type > 12 || nLinear <= 0) return 1;
    sym = ZBarcode_Create();
    sym->symbology = bar ? composite[cc->Type] : linear[cc->Type];
    if (cc->Type == 6 && cc->Segment < 22) {
        /* Expanded Stacked: Segment is the number of segments a row, in pairs for libzint. */
        sym->symbology = bar ? BARCODE_DBAR_EXPSTK_CC : BARCODE_DBAR_EXPSTK;
        sym->option_2 = cc->Segment / 2;
    }
    if (bar && cc->Type == 12) sym->option_1 = 3;           /* CC-C */
    sym->height = cc->Height;
    if (isGS1Linear && (mode = gs1_bracket(cc->dtp, nLinear, primary)) < 0) { ZBarcode_Delete(sym); return 1; }
    if (!isGS1Linear) {
        memcpy(primary, cc->dtp, nLinear);
        primary[nLinear] = 0;
    }
    if (bar) {
        /* The linear part is the primary message, the composite component the data. */
        if (strlen(primary) >= sizeof(sym->primary) || (mode = gs1_bracket(bar + 1, cc->dt_len - nLinear - 1, gs1)) < 0) {
            ZBarcode_Delete(sym);
            return 1;
        }
        strcpy(sym->primary, primary);
    } else {
        strcpy(gs1, primary);
    }
    sym->input_mode = mode | HEIGHTPERROW_MODE;
    return encode(sym, (const unsigned char *)gs1, (int)strlen(gs1), cc->Minb, cc->Minb, 0, rs);
}
