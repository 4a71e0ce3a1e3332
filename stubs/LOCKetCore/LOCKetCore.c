/*
 * Stand-in for the program's missing native library LOCKetCore, the one that
 * LocketCoreApi P/Invokes: RSA key pairs, key wrapping, AES strings, .lkt
 * files and the local account store. OpenSSL libcrypto does the cryptography,
 * sqlite3 keeps the accounts.
 *
 * Conventions:
 * - every string input is bytes plus a length, not NUL-terminated; a single
 *   space counts as empty;
 * - hex output is upper case, hex input may be either case;
 * - keys are RSA-1024, PKCS#1 DER in hex (RSAPublicKey / RSAPrivateKey);
 * - a wrapped text is hex(IV || AES-256-CBC(text)), key = SHA-256(kk);
 * - a file key is 32 random bytes, "raw" as 64 hex characters, wrapped for a
 *   public key with RSA-OAEP (SHA-1) as hex;
 * - a .lkt file is the line "%LOCKet-1.0.0|<id>\n" and then the plain bytes
 *   under AES-256-CTR with the file key, IV = first 16 bytes of SHA-256(id).
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include <openssl/evp.h>
#include <openssl/rand.h>
#include <openssl/rsa.h>
#include <openssl/x509.h>
#include <sqlite3.h>

#ifdef _WIN32
#define LKT_API __declspec(dllexport)
#define LKT_CALL __cdecl
#define fseek64 _fseeki64
#define ftell64 _ftelli64
#else
#define LKT_API __attribute__((visibility("default")))
#define LKT_CALL
#define fseek64 fseeko
#define ftell64 ftello
#endif

typedef unsigned char u8;

/* LKT_ERROR values used here (src/LKT_ERROR.cs). */
enum {
  E_OK = 1000,
  E_CANCEL = 1001,
  E_LKT_ACCOUNT = 1002,
  E_FILE_NOT_EXIST = 1003,
  E_FILE_IN_USE = 1004,
  E_INVALID_LKT = 1011,
  E_WRITE_FILE_DENIED = 1018
};

/* Same layout as the C# struct LOCKet.ProgressInfo; updated in place. */
typedef struct {
  double TotalBytes;
  long long InproBytes;
  int IsCanceled;
} ProgressInfo;

/* Capacities of the callers' buffers, terminating NUL included. */
#define CAP_KEY_SB 3000   /* StringBuilder(3000) for key texts */
#define CAP_RESULT 3000   /* byte[3000] for ref-byte outputs */
#define CAP_UUID 64       /* LKT_HEADER_UUID_LENGTH */
#define CAP_FILEKEY 2048  /* LKT_ENCRYPT_KEY_LENGTH */
#define CAP_HASH 64       /* LKT_FILE_HASH_LENGTH */
#define CAP_HEADER 256    /* LKT_FILE_HEADER_2_LENGTH */
#define CAP_SID 256       /* GetUserInfo buffers */
#define CAP_PK 2048
#define CAP_PV 3096

#define RSA_BITS 1024
#define FILE_KEY_LEN 32
#define CHUNK (64 * 1024)

static const char LKT_PREFIX[] = "%LOCKet-1.0.0|";
#define PREFIX_LEN (sizeof LKT_PREFIX - 1)
#define ID_MAX (CAP_UUID - 1)
#define HEADER_MAX (PREFIX_LEN + ID_MAX + 1)

/* ---- small helpers ---- */

static size_t arglen(const u8 *p, int len)
{
  if (!p || len <= 0 || (len == 1 && p[0] == ' '))
    return 0;
  return (size_t)len;
}

static char *cstr(const u8 *p, int len)
{
  size_t n = arglen(p, len);
  char *s = malloc(n + 1);
  if (s) {
    if (n)
      memcpy(s, p, n);
    s[n] = '\0';
  }
  return s;
}

static void put_str(char *out, const char *s)
{
  if (out)
    strcpy(out, s);
}

static void hex_encode(char *out, const u8 *in, size_t n)
{
  static const char digits[] = "0123456789ABCDEF";
  size_t i;
  for (i = 0; i < n; i++) {
    out[2 * i] = digits[in[i] >> 4];
    out[2 * i + 1] = digits[in[i] & 15];
  }
  out[2 * n] = '\0';
}

static int hex_digit(u8 c)
{
  if (c >= '0' && c <= '9') return c - '0';
  if (c >= 'a' && c <= 'f') return c - 'a' + 10;
  if (c >= 'A' && c <= 'F') return c - 'A' + 10;
  return -1;
}

/* Decodes n hex characters into a new buffer; NULL on bad input. */
static u8 *hex_decode(const u8 *in, size_t n, size_t *outlen)
{
  size_t i;
  u8 *out;
  if (n % 2)
    return NULL;
  out = malloc(n / 2 + 1);
  if (!out)
    return NULL;
  for (i = 0; i < n / 2; i++) {
    int hi = hex_digit(in[2 * i]), lo = hex_digit(in[2 * i + 1]);
    if (hi < 0 || lo < 0) {
      free(out);
      return NULL;
    }
    out[i] = (u8)(hi << 4 | lo);
  }
  *outlen = n / 2;
  return out;
}

static void sha256(const u8 *in, size_t n, u8 out[32])
{
  EVP_Digest(in, n, out, NULL, EVP_sha256(), NULL);
}

/* AES-CBC with PKCS#7 padding; returns the output length or -1. */
static int aes_cbc(int enc, const EVP_CIPHER *cipher, const u8 *key,
                   const u8 *iv, const u8 *in, size_t n, u8 *out)
{
  EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
  int len1 = 0, len2 = 0, ok;
  ok = ctx && EVP_CipherInit_ex(ctx, cipher, NULL, key, iv, enc)
       && EVP_CipherUpdate(ctx, out, &len1, in, (int)n)
       && EVP_CipherFinal_ex(ctx, out + len1, &len2);
  EVP_CIPHER_CTX_free(ctx);
  return ok ? len1 + len2 : -1;
}

/* Wraps text with kk: hex(IV || AES-256-CBC(SHA-256(kk), IV, text)).
   Writes "" when the result would not fit cap characters. */
static void wrap_text(const u8 *kk, size_t kklen, const u8 *text, size_t n,
                      char *out, size_t cap)
{
  u8 key[32], *buf;
  size_t total = 16 + (n / 16 + 1) * 16;
  int len;

  out[0] = '\0';
  if (2 * total + 1 > cap || !(buf = malloc(total)))
    return;
  sha256(kk, kklen, key);
  if (RAND_bytes(buf, 16) == 1
      && (len = aes_cbc(1, EVP_aes_256_cbc(), key, buf, text, n, buf + 16)) >= 0)
    hex_encode(out, buf, 16 + (size_t)len);
  OPENSSL_cleanse(key, sizeof key);
  free(buf);
}

/* Reverses wrap_text into out (at most cap bytes); returns the length or -1. */
static int unwrap_text(const u8 *kk, size_t kklen, const u8 *hex, size_t n,
                       u8 *out, size_t cap)
{
  u8 key[32], *buf, *plain;
  size_t blen;
  int len = -1;

  if (!(buf = hex_decode(hex, n, &blen)))
    return -1;
  if (blen >= 32 && blen % 16 == 0 && (plain = malloc(blen))) {
    sha256(kk, kklen, key);
    len = aes_cbc(0, EVP_aes_256_cbc(), key, buf, buf + 16, blen - 16, plain);
    if (len > (int)cap)
      len = -1;
    if (len > 0)
      memcpy(out, plain, (size_t)len);
    OPENSSL_cleanse(key, sizeof key);
    OPENSSL_cleanse(plain, blen);
    free(plain);
  }
  free(buf);
  return len;
}

/* ---- RSA keys ---- */

/* Loads a key from its PKCS#1 DER hex; priv selects RSAPrivateKey. */
static EVP_PKEY *load_key(const u8 *hex, size_t n, int priv)
{
  size_t dlen;
  u8 *der = hex_decode(hex, n, &dlen);
  const u8 *p = der;
  EVP_PKEY *key = NULL;

  if (!der)
    return NULL;
  if (dlen)
    key = priv ? d2i_PrivateKey(EVP_PKEY_RSA, NULL, &p, (long)dlen)
               : d2i_PublicKey(EVP_PKEY_RSA, NULL, &p, (long)dlen);
  OPENSSL_cleanse(der, dlen);
  free(der);
  return key;
}

/* RSA-OAEP; returns the output length or -1. out holds EVP_PKEY_get_size. */
static int rsa_oaep(int enc, EVP_PKEY *key, const u8 *in, size_t n, u8 *out)
{
  EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new_from_pkey(NULL, key, NULL);
  size_t outlen = (size_t)EVP_PKEY_get_size(key);
  int ok = ctx
           && (enc ? EVP_PKEY_encrypt_init(ctx) : EVP_PKEY_decrypt_init(ctx)) > 0
           && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_OAEP_PADDING) > 0
           && (enc ? EVP_PKEY_encrypt(ctx, out, &outlen, in, n)
                   : EVP_PKEY_decrypt(ctx, out, &outlen, in, n)) > 0;
  EVP_PKEY_CTX_free(ctx);
  return ok ? (int)outlen : -1;
}

/* Wraps a 32-byte file key for the public key pk (hex); hex into out. */
static int wrap_file_key(const u8 *pk, size_t pklen, const u8 fkey[FILE_KEY_LEN],
                         char *out, size_t cap)
{
  EVP_PKEY *key = load_key(pk, pklen, 0);
  u8 *buf;
  int len = -1;

  if (!key)
    return -1;
  if ((buf = malloc((size_t)EVP_PKEY_get_size(key)))) {
    len = rsa_oaep(1, key, fkey, FILE_KEY_LEN, buf);
    if (len >= 0 && 2 * (size_t)len + 1 <= cap)
      hex_encode(out, buf, (size_t)len);
    else
      len = -1;
    free(buf);
  }
  EVP_PKEY_free(key);
  return len;
}

/* Unwraps a wrapped file key (hex) with the clear private key pv (hex). */
static int unwrap_file_key(const u8 *enc, size_t enclen, const u8 *pv,
                           size_t pvlen, u8 fkey[FILE_KEY_LEN])
{
  EVP_PKEY *key = load_key(pv, pvlen, 1);
  u8 *in = NULL, *buf = NULL;
  size_t inlen;
  int len = -1;

  if (key && (in = hex_decode(enc, enclen, &inlen))
      && (buf = malloc((size_t)EVP_PKEY_get_size(key)))) {
    len = rsa_oaep(0, key, in, inlen, buf);
    if (len == FILE_KEY_LEN)
      memcpy(fkey, buf, FILE_KEY_LEN);
    else
      len = -1;
    OPENSSL_cleanse(buf, (size_t)EVP_PKEY_get_size(key));
  }
  free(buf);
  free(in);
  EVP_PKEY_free(key);
  return len == FILE_KEY_LEN ? 0 : -1;
}

/* ---- .lkt header ---- */

/* Parses "%LOCKet-1.0.0|<id>\n" at p; copies the id and returns the header
   length, or 0 when p does not start with a header line. */
static size_t parse_header(const u8 *p, size_t n, char *id)
{
  size_t i;
  if (n < PREFIX_LEN + 2 || memcmp(p, LKT_PREFIX, PREFIX_LEN) != 0)
    return 0;
  for (i = PREFIX_LEN; i < n && i - PREFIX_LEN <= ID_MAX; i++) {
    if (p[i] == '\n') {
      if (i == PREFIX_LEN)
        return 0;
      memcpy(id, p + PREFIX_LEN, i - PREFIX_LEN);
      id[i - PREFIX_LEN] = '\0';
      return i + 1;
    }
    if (p[i] < 0x21 || p[i] > 0x7e)
      return 0;
  }
  return 0;
}

static int is_image(const u8 *p, size_t n)
{
  return (n >= 3 && memcmp(p, "\xFF\xD8\xFF", 3) == 0)
         || (n >= 8 && memcmp(p, "\x89PNG\r\n\x1A\n", 8) == 0)
         || (n >= 6 && (memcmp(p, "GIF87a", 6) == 0 || memcmp(p, "GIF89a", 6) == 0))
         || (n >= 2 && memcmp(p, "BM", 2) == 0);
}

/* Finds the last header line anywhere in f (an image carrier). */
static int find_last_header(FILE *f, char *id)
{
  static const size_t keep_max = HEADER_MAX - 1;
  u8 *buf = malloc(CHUNK + keep_max);
  char cand[CAP_UUID];
  size_t keep = 0, n, limit, p;
  int found = 0, eof = 0;

  if (!buf)
    return 0;
  rewind(f);
  while (!eof) {
    n = fread(buf + keep, 1, CHUNK, f);
    eof = n < CHUNK;
    n += keep;
    limit = eof ? n : n - keep_max;
    for (p = 0; p < limit; p++)
      if (buf[p] == '%' && parse_header(buf + p, n - p, cand)) {
        strcpy(id, cand);
        found = 1;
      }
    keep = n - limit;
    memmove(buf, buf + limit, keep);
  }
  free(buf);
  return found;
}

/* Reads the file id: from the header at offset 0, or for an image file from
   the last header line inside it. */
static int read_file_id(const char *path, char *id)
{
  u8 head[HEADER_MAX];
  size_t n;
  int found = 0;
  FILE *f = fopen(path, "rb");

  if (!f)
    return 0;
  n = fread(head, 1, sizeof head, f);
  if (parse_header(head, n, id))
    found = 1;
  else if (is_image(head, n))
    found = find_last_header(f, id);
  fclose(f);
  return found;
}

/* ---- file streaming ---- */

static int canceled(volatile ProgressInfo *prog)
{
  return prog && prog->IsCanceled == 1;
}

static int open_error(void)
{
  return errno == ENOENT ? E_FILE_NOT_EXIST : E_FILE_IN_USE;
}

/* AES-256-CTR from in to out over total bytes, SHA-1 over everything written
   when sha is set; progress and cancel through prog. */
static int ctr_stream(FILE *in, FILE *out, long long total, const u8 key[32],
                      const char *id, EVP_MD_CTX *sha, volatile ProgressInfo *prog)
{
  EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
  u8 iv[32], *buf = malloc(2 * CHUNK);
  long long done = 0;
  int rc = E_OK, outl;
  size_t n;

  if (prog) {
    prog->TotalBytes = (double)total;
    prog->InproBytes = 0;
  }
  sha256((const u8 *)id, strlen(id), iv);
  if (!ctx || !buf || !EVP_EncryptInit_ex(ctx, EVP_aes_256_ctr(), NULL, key, iv))
    rc = E_FILE_IN_USE;
  while (rc == E_OK && done < total) {
    if (canceled(prog)) {
      rc = E_CANCEL;
      break;
    }
    n = fread(buf, 1, total - done < CHUNK ? (size_t)(total - done) : CHUNK, in);
    if (n == 0) {
      rc = E_FILE_IN_USE;
      break;
    }
    if (!EVP_EncryptUpdate(ctx, buf + CHUNK, &outl, buf, (int)n)
        || fwrite(buf + CHUNK, 1, (size_t)outl, out) != (size_t)outl) {
      rc = E_WRITE_FILE_DENIED;
      break;
    }
    if (sha)
      EVP_DigestUpdate(sha, buf + CHUNK, (size_t)outl);
    done += (long long)n;
    if (prog)
      prog->InproBytes = done;
  }
  if (rc == E_OK && canceled(prog))
    rc = E_CANCEL;
  EVP_CIPHER_CTX_free(ctx);
  if (buf)
    OPENSSL_cleanse(buf, 2 * CHUNK);
  free(buf);
  return rc;
}

static long long file_size(FILE *f)
{
  long long size;
  if (fseek64(f, 0, SEEK_END) != 0 || (size = (long long)ftell64(f)) < 0)
    return -1;
  return fseek64(f, 0, SEEK_SET) == 0 ? size : -1;
}

/* Closes out and removes it unless rc is E_OK. */
static int finish_output(FILE *out, const char *path, int rc)
{
  if (fclose(out) != 0 && rc == E_OK)
    rc = E_WRITE_FILE_DENIED;
  if (rc != E_OK)
    remove(path);
  return rc;
}

static int decode_lkt(const u8 *pv, int pvLen, const u8 *lkt, int lktLen,
                      const u8 *plain, int plainLen, const u8 *enc, int encLen,
                      volatile ProgressInfo *prog)
{
  char *lktPath = cstr(lkt, lktLen), *plainPath = cstr(plain, plainLen);
  char id[CAP_UUID];
  u8 head[HEADER_MAX], fkey[FILE_KEY_LEN];
  FILE *in = NULL, *out = NULL;
  long long size = 0;
  size_t hlen = 0;
  int rc = E_OK;

  if (!lktPath || !plainPath || !*lktPath || !*plainPath)
    rc = E_FILE_NOT_EXIST;
  else if (!(in = fopen(lktPath, "rb")))
    rc = open_error();
  else if ((size = file_size(in)) < 0)
    rc = E_FILE_IN_USE;
  else if (!(hlen = parse_header(head, fread(head, 1, sizeof head, in), id)))
    rc = E_INVALID_LKT;
  else if (unwrap_file_key(enc, arglen(enc, encLen), pv, arglen(pv, pvLen), fkey) != 0)
    rc = E_INVALID_LKT;
  else if (fseek64(in, (long long)hlen, SEEK_SET) != 0)
    rc = E_FILE_IN_USE;
  else if (!(out = fopen(plainPath, "wb")))
    rc = E_WRITE_FILE_DENIED;
  else
    rc = finish_output(out, plainPath,
                       ctr_stream(in, out, size - (long long)hlen, fkey, id, NULL, prog));
  if (in)
    fclose(in);
  OPENSSL_cleanse(fkey, sizeof fkey);
  free(lktPath);
  free(plainPath);
  return rc;
}

/* ---- exported: files ---- */

LKT_API int LKT_CALL EncodeFile(const u8 *pk, int pkLen, const u8 *lkt, int lktLen,
                                const u8 *plain, int plainLen, const u8 *thumb, int thumbLen,
                                char *fileuuid, char *filekey, char *fileHash,
                                ProgressInfo *proc)
{
  volatile ProgressInfo *prog = proc;
  char *lktPath = cstr(lkt, lktLen), *plainPath = cstr(plain, plainLen);
  char id[37], key[CAP_FILEKEY], hash[41], header[HEADER_MAX + 1];
  u8 fkey[FILE_KEY_LEN], u[16], md[20];
  EVP_MD_CTX *sha = EVP_MD_CTX_new();
  FILE *in = NULL, *out = NULL;
  long long size = 0;
  int rc = E_OK;

  (void)thumb;
  (void)thumbLen;
  put_str(fileuuid, "");
  put_str(filekey, "");
  put_str(fileHash, "");

  if (!lktPath || !plainPath || !*lktPath || !*plainPath)
    rc = E_FILE_NOT_EXIST;
  else if (!sha || RAND_bytes(fkey, FILE_KEY_LEN) != 1 || RAND_bytes(u, sizeof u) != 1)
    rc = E_FILE_IN_USE;
  else if (wrap_file_key(pk, arglen(pk, pkLen), fkey, key, sizeof key) < 0)
    rc = E_LKT_ACCOUNT;
  else if (!(in = fopen(plainPath, "rb")))
    rc = open_error();
  else if ((size = file_size(in)) < 0)
    rc = E_FILE_IN_USE;
  else if (!(out = fopen(lktPath, "wb")))
    rc = E_WRITE_FILE_DENIED;
  else {
    u[6] = (u8)((u[6] & 0x0f) | 0x40); /* random UUID, version 4 */
    u[8] = (u8)((u[8] & 0x3f) | 0x80);
    snprintf(id, sizeof id,
             "%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
             u[0], u[1], u[2], u[3], u[4], u[5], u[6], u[7],
             u[8], u[9], u[10], u[11], u[12], u[13], u[14], u[15]);
    snprintf(header, sizeof header, "%s%s\n", LKT_PREFIX, id);
    EVP_DigestInit_ex(sha, EVP_sha1(), NULL);
    EVP_DigestUpdate(sha, header, strlen(header));
    if (fwrite(header, 1, strlen(header), out) != strlen(header))
      rc = E_WRITE_FILE_DENIED;
    else
      rc = ctr_stream(in, out, size, fkey, id, sha, prog);
    rc = finish_output(out, lktPath, rc);
    if (rc == E_OK && EVP_DigestFinal_ex(sha, md, NULL)) {
      hex_encode(hash, md, sizeof md);
      put_str(fileuuid, id);
      put_str(filekey, key);
      put_str(fileHash, hash);
    }
  }
  if (in)
    fclose(in);
  EVP_MD_CTX_free(sha);
  OPENSSL_cleanse(fkey, sizeof fkey);
  free(lktPath);
  free(plainPath);
  return rc;
}

LKT_API int LKT_CALL DecodeFile(const u8 *pv, int pvLen, const u8 *lkt, int lktLen,
                                const u8 *plain, int plainLen, const u8 *encKey, int encKeyLen,
                                ProgressInfo *proc)
{
  return decode_lkt(pv, pvLen, lkt, lktLen, plain, plainLen, encKey, encKeyLen, proc);
}

LKT_API int LKT_CALL OpenLktFile(const u8 *pv, int pvLen, const u8 *lkt, int lktLen,
                                 const u8 *plain, int plainLen, const u8 *encKey, int encKeyLen,
                                 ProgressInfo *proc)
{
  return decode_lkt(pv, pvLen, lkt, lktLen, plain, plainLen, encKey, encKeyLen, proc);
}

LKT_API void LKT_CALL GetFileID(const u8 *path, int pathLen, char *fileID)
{
  char *p = cstr(path, pathLen), id[CAP_UUID];

  put_str(fileID, "");
  if (p && *p && read_file_id(p, id))
    put_str(fileID, id);
  free(p);
}

LKT_API void LKT_CALL GetFileHeader(const u8 *path, int pathLen, char *fileHeader)
{
  char *p = cstr(path, pathLen), id[CAP_UUID];

  put_str(fileHeader, "");
  if (p && *p && read_file_id(p, id) && fileHeader)
    snprintf(fileHeader, CAP_HEADER, "%s%s", LKT_PREFIX, id);
  free(p);
}

/* ---- exported: keys and strings ---- */

LKT_API void LKT_CALL GenerateRSAKeyPair(const u8 *kk, int kkLen,
                                         char *publicKeyHex, char *privateKeyHex)
{
  EVP_PKEY *key = EVP_RSA_gen(RSA_BITS);
  u8 *pub = NULL, *priv = NULL;
  char *privHex = NULL;
  int publen = -1, privlen = -1;

  if (!publicKeyHex || !privateKeyHex) {
    EVP_PKEY_free(key);
    return;
  }
  *publicKeyHex = *privateKeyHex = '\0';
  if (key) {
    publen = i2d_PublicKey(key, &pub);
    privlen = i2d_PrivateKey(key, &priv);
  }
  if (publen > 0 && privlen > 0 && 2 * (size_t)publen < CAP_KEY_SB
      && (privHex = malloc(2 * (size_t)privlen + 1))) {
    hex_encode(privHex, priv, (size_t)privlen);
    wrap_text(kk, arglen(kk, kkLen), (const u8 *)privHex, 2 * (size_t)privlen,
              privateKeyHex, CAP_KEY_SB);
    if (*privateKeyHex)
      hex_encode(publicKeyHex, pub, (size_t)publen);
    OPENSSL_cleanse(privHex, 2 * (size_t)privlen);
  }
  if (priv)
    OPENSSL_cleanse(priv, (size_t)privlen);
  free(privHex);
  OPENSSL_free(pub);
  OPENSSL_free(priv);
  EVP_PKEY_free(key);
}

LKT_API void LKT_CALL EncryptStringWithKey(const u8 *kk, int kkLen, const u8 *str, int strLen,
                                           char *enStrHex)
{
  if (enStrHex)
    wrap_text(kk, arglen(kk, kkLen), str, arglen(str, strLen), enStrHex, CAP_KEY_SB);
}

LKT_API void LKT_CALL DecryptPVKeyWithKK(const u8 *pvHex, int pvLen, const u8 *kk, int kkLen,
                                         u8 *result, int *resultLen)
{
  int len = result ? unwrap_text(kk, arglen(kk, kkLen), pvHex, arglen(pvHex, pvLen),
                                result, CAP_RESULT) : -1;
  if (resultLen)
    *resultLen = len > 0 ? len : 0;
}

/* Key bytes as given for AES-128/192/256, else SHA-256 of them for AES-256. */
static const EVP_CIPHER *string_cipher(const u8 *key, size_t n, u8 out[32])
{
  if (n == 16 || n == 24 || n == 32) {
    memcpy(out, key, n);
    return n == 16 ? EVP_aes_128_cbc() : n == 24 ? EVP_aes_192_cbc() : EVP_aes_256_cbc();
  }
  sha256(key, n, out);
  return EVP_aes_256_cbc();
}

LKT_API void LKT_CALL AESEncryptString(const u8 *str, int strLen, const u8 *key, int keyLen,
                                       const u8 *iv, int ivLen, char *resultHex)
{
  size_t n = arglen(str, strLen);
  u8 k[32], *buf;
  const EVP_CIPHER *cipher = string_cipher(key, arglen(key, keyLen), k);
  int len;

  put_str(resultHex, "");
  if (resultHex && ivLen == 16 && iv && (buf = malloc(n + 16))) {
    if ((len = aes_cbc(1, cipher, k, iv, str, n, buf)) >= 0)
      hex_encode(resultHex, buf, (size_t)len);
    free(buf);
  }
  OPENSSL_cleanse(k, sizeof k);
}

LKT_API void LKT_CALL AESDecryptString(const u8 *strHex, int strHexLen, const u8 *key, int keyLen,
                                       const u8 *iv, int ivLen, char *resultHex)
{
  size_t n;
  u8 k[32], *in, *buf;
  const EVP_CIPHER *cipher = string_cipher(key, arglen(key, keyLen), k);
  int len;

  put_str(resultHex, "");
  if (resultHex && ivLen == 16 && iv
      && (in = hex_decode(strHex, arglen(strHex, strHexLen), &n))) {
    if (n && n % 16 == 0 && (buf = malloc(n + 16))) {
      if ((len = aes_cbc(0, cipher, k, iv, in, n, buf)) >= 0)
        hex_encode(resultHex, buf, (size_t)len);
      OPENSSL_cleanse(buf, n + 16);
      free(buf);
    }
    free(in);
  }
  OPENSSL_cleanse(k, sizeof k);
}

LKT_API void LKT_CALL EncryptFileKeyWithPk(const u8 *fileKeyHex, int fileKeyLen,
                                           const u8 *pk, int pkLen,
                                           u8 *result, int *resultLen)
{
  char hex[CAP_RESULT + 1];
  size_t n;
  u8 *fkey = hex_decode(fileKeyHex, arglen(fileKeyHex, fileKeyLen), &n);
  int len = -1;

  if (result && fkey && n == FILE_KEY_LEN
      && (len = wrap_file_key(pk, arglen(pk, pkLen), fkey, hex, sizeof hex)) >= 0)
    memcpy(result, hex, 2 * (size_t)len);
  if (resultLen)
    *resultLen = len >= 0 ? 2 * len : 0;
  if (fkey)
    OPENSSL_cleanse(fkey, n);
  free(fkey);
}

LKT_API void LKT_CALL DecryptFileKeyWithPv(const u8 *fileKeyHex, int fileKeyLen,
                                           const u8 *pv, int pvLen,
                                           u8 *result, int *resultLen)
{
  u8 fkey[FILE_KEY_LEN];
  char hex[2 * FILE_KEY_LEN + 1];
  int ok = result && unwrap_file_key(fileKeyHex, arglen(fileKeyHex, fileKeyLen),
                           pv, arglen(pv, pvLen), fkey) == 0;

  if (ok) {
    hex_encode(hex, fkey, FILE_KEY_LEN);
    memcpy(result, hex, 2 * FILE_KEY_LEN);
  }
  if (resultLen)
    *resultLen = ok ? 2 * FILE_KEY_LEN : 0;
  OPENSSL_cleanse(fkey, sizeof fkey);
  OPENSSL_cleanse(hex, sizeof hex);
}

/* ---- exported: local account store ---- */

static sqlite3 *open_store(const u8 *db, int dbLen)
{
  char *path = cstr(db, dbLen);
  sqlite3 *h = NULL;

  if (path && *path
      && sqlite3_open_v2(path, &h, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE, NULL) == SQLITE_OK) {
    sqlite3_busy_timeout(h, 5000);
    if (sqlite3_exec(h, "CREATE TABLE IF NOT EXISTS LocketUser ("
                        "phone TEXT PRIMARY KEY, sid TEXT NOT NULL DEFAULT '', "
                        "pk TEXT NOT NULL DEFAULT '', pv TEXT NOT NULL DEFAULT '', "
                        "tempid INTEGER NOT NULL DEFAULT 0, psdcount INTEGER NOT NULL DEFAULT 0)",
                     NULL, NULL, NULL) != SQLITE_OK) {
      sqlite3_close(h);
      h = NULL;
    }
  } else if (h) {
    sqlite3_close(h);
    h = NULL;
  }
  free(path);
  return h;
}

static void bind_text(sqlite3_stmt *st, int i, const u8 *p, int len)
{
  sqlite3_bind_text(st, i, p ? (const char *)p : "", (int)arglen(p, len), SQLITE_TRANSIENT);
}

/* Copies column i into out when it fits cap bytes; returns the length or 0. */
static int column_to(sqlite3_stmt *st, int i, u8 *out, int cap)
{
  const unsigned char *s = sqlite3_column_text(st, i);
  int n = sqlite3_column_bytes(st, i);

  if (!s || !out || n > cap)
    return 0;
  memcpy(out, s, (size_t)n);
  return n;
}

LKT_API void LKT_CALL GetUserInfo(const u8 *db, int dbLen, const u8 *userID, int idLen,
                                  u8 *sid, int *sidLen, u8 *pk, int *pkLen,
                                  u8 *pv, int *pvLen, int *tempId, int *psdCount)
{
  sqlite3 *h = open_store(db, dbLen);
  sqlite3_stmt *st = NULL;
  int s = 0, k = 0, v = 0, t = 0, c = 0;

  if (h && sqlite3_prepare_v2(h, "SELECT sid, pk, pv, tempid, psdcount FROM LocketUser "
                                 "WHERE phone = ?", -1, &st, NULL) == SQLITE_OK) {
    bind_text(st, 1, userID, idLen);
    if (sqlite3_step(st) == SQLITE_ROW) {
      s = column_to(st, 0, sid, CAP_SID);
      k = column_to(st, 1, pk, CAP_PK);
      v = column_to(st, 2, pv, CAP_PV);
      t = sqlite3_column_int(st, 3);
      c = sqlite3_column_int(st, 4);
    }
  }
  sqlite3_finalize(st);
  sqlite3_close(h);
  if (sidLen) *sidLen = s;
  if (pkLen) *pkLen = k;
  if (pvLen) *pvLen = v;
  if (tempId) *tempId = t;
  if (psdCount) *psdCount = c;
}

LKT_API void LKT_CALL UpdateUserInfo(const u8 *db, int dbLen, const u8 *userid, int idLen,
                                     const u8 *pwd, int pwdLen, const u8 *pk, int pkLen,
                                     const u8 *pv, int pvLen, int tempId, int psdCount)
{
  sqlite3 *h = open_store(db, dbLen);
  sqlite3_stmt *st = NULL;

  if (h && sqlite3_prepare_v2(h, "INSERT OR REPLACE INTO LocketUser "
                                 "(phone, sid, pk, pv, tempid, psdcount) VALUES (?, ?, ?, ?, ?, ?)",
                              -1, &st, NULL) == SQLITE_OK) {
    bind_text(st, 1, userid, idLen);
    bind_text(st, 2, pwd, pwdLen);
    bind_text(st, 3, pk, pkLen);
    bind_text(st, 4, pv, pvLen);
    sqlite3_bind_int(st, 5, tempId);
    sqlite3_bind_int(st, 6, psdCount);
    sqlite3_step(st);
  }
  sqlite3_finalize(st);
  sqlite3_close(h);
}

LKT_API void LKT_CALL UpdatePsdCount(const u8 *db, int dbLen, const u8 *userid, int idLen,
                                     int psdCount)
{
  sqlite3 *h = open_store(db, dbLen);
  sqlite3_stmt *st = NULL;

  if (h && sqlite3_prepare_v2(h, "INSERT INTO LocketUser (phone, psdcount) VALUES (?, ?) "
                                 "ON CONFLICT(phone) DO UPDATE SET psdcount = excluded.psdcount",
                              -1, &st, NULL) == SQLITE_OK) {
    bind_text(st, 1, userid, idLen);
    sqlite3_bind_int(st, 2, psdCount);
    sqlite3_step(st);
  }
  sqlite3_finalize(st);
  sqlite3_close(h);
}
