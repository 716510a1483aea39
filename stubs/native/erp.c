#define OPENSSL_SUPPRESS_DEPRECATED
/* Stand-in for the cashier system's erp.dll (GetUser), which hands ErpClient its launch parameters.
 * It reads the request the way ErpClient builds it (DES, MD5 check) and answers, in the layout that
 * ClientGet.Decryption reads, for the seat given by environment variables:
 *   ERP_PLACE_CODE (100001), ERP_SERVER_IP (billing center, 127.0.0.1), ERP_MACHINE_NUM (W016),
 *   ERP_USER_NO (13800000000), ERP_TIME_OFFSET (seconds added to the current time, 0).
 * Answer fields: time|place code|billing center address|0|machine number|user number. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <openssl/des.h>
#include <openssl/md5.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

static const unsigned char KEY2[8] = {'K', 'E', 'Y', '2', 'H', 'E', 'R', 'E'};
/* Where the 8 key bytes stand in the 24-byte check block; the 16 MD5 bytes fill the rest in order. */
static const int KEY_POS[8] = {11, 15, 6, 12, 8, 1, 16, 3};

/* DES-CBC with PKCS7 padding, the key also the IV; returns the output length, -1 on bad padding. */
static int des_cbc(const unsigned char *key, const unsigned char *in, int len, unsigned char *out, int enc)
{
    DES_key_schedule ks;
    DES_cblock iv;
    int n = len, i;
    unsigned char *buf;
    memcpy(iv, key, 8);
    DES_set_key_unchecked((const_DES_cblock *)key, &ks);
    if (enc) {
        int pad = 8 - len % 8;
        n = len + pad;
        buf = malloc(n);
        memcpy(buf, in, len);
        memset(buf + len, pad, pad);
        DES_ncbc_encrypt(buf, out, n, &ks, &iv, DES_ENCRYPT);
        free(buf);
        return n;
    }
    if (len <= 0 || len % 8) return -1;
    DES_ncbc_encrypt(in, out, len, &ks, &iv, DES_DECRYPT);
    if (out[len - 1] < 1 || out[len - 1] > 8) return -1;
    for (i = 0; i < out[len - 1]; i++) if (out[len - 1 - i] != out[len - 1]) return -1;
    return len - out[len - 1];
}

static void check_block(const unsigned char *data, int len, const unsigned char *key, unsigned char *block)
{
    unsigned char md5[16];
    int i, k = 0, used[24] = {0};
    MD5(data, len, md5);
    for (i = 0; i < 8; i++) { block[KEY_POS[i]] = key[i]; used[KEY_POS[i]] = 1; }
    for (i = 0; i < 24; i++) if (!used[i]) block[i] = md5[k++];
}

static const char *env(const char *name, const char *def)
{
    const char *v = getenv(name);
    return v && *v ? v : def;
}

static char *answer_empty(void)
{
    char *s = malloc(1);
    s[0] = 0;
    return s;
}

char *GetUser(const char *request)
{
    int len = strlen(request), n, i;
    unsigned char *raw = malloc(len + 8), *all = malloc(len + 8), key1[8], check[24], *enc, *out;
    char payload[512], stamp[16], *b64;
    time_t now;

    /* read the request: base64(DES_key2(DES_key1(time) + check block)) */
    n = EVP_DecodeBlock(raw, (const unsigned char *)request, len);
    while (len > 0 && request[len - 1] == '=') { n--; len--; }
    n = n < 0 ? -1 : des_cbc(KEY2, raw, n, all, 0);
    if (n < 24) { free(raw); free(all); return answer_empty(); }
    for (i = 0; i < 8; i++) key1[i] = all[n - 24 + KEY_POS[i]];
    check_block(all, n - 24, key1, check);
    if (memcmp(check, all + n - 24, 24) || des_cbc(key1, all, n - 24, raw, 0) != 14) {
        free(raw); free(all); return answer_empty();
    }
    free(raw); free(all);

    now = time(NULL) + atol(env("ERP_TIME_OFFSET", "0"));
    strftime(stamp, sizeof stamp, "%Y%m%d%H%M%S", localtime(&now));
    snprintf(payload, sizeof payload, "%s|%s|%s|0|%s|%s", stamp, env("ERP_PLACE_CODE", "100001"),
             env("ERP_SERVER_IP", "127.0.0.1"), env("ERP_MACHINE_NUM", "W016"), env("ERP_USER_NO", "13800000000"));

    /* answer: base64(DES_key2(DES_key5(payload) + check block holding key5)) */
    do { RAND_bytes(key1, 8); for (i = 0; i < 8 && key1[i] && key1[i] != 255; i++); } while (i < 8);
    len = strlen(payload);
    enc = malloc(len + 8 + 24);
    n = des_cbc(key1, (unsigned char *)payload, len, enc, 1);
    check_block(enc, n, key1, enc + n);
    out = malloc(n + 24 + 8);
    n = des_cbc(KEY2, enc, n + 24, out, 1);
    b64 = malloc(4 * (n / 3 + 1) + 1);
    EVP_EncodeBlock((unsigned char *)b64, out, n);
    free(enc); free(out);
    return b64;
}
