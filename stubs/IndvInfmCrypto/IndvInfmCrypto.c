/*
 * Stand-in for the vendor's native library IndvInfmCrypto.dll, which can't be had here.
 * It holds only the ten functions that clsCryption calls and does the real work through
 * OpenSSL's libcrypto: AES-256-CBC with key and IV derived from the password and a random
 * salt (PBKDF2-HMAC-SHA256); the salt is put in front of the cipher text.
 * clsCryption reads the Base64 text and the error message as UTF-16 text up to the first 16-bit zero,
 * so each one handed out here is followed by three zero bytes.
 */
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

#define SALT_LEN 8
#define ITERATIONS 10000

typedef struct {
    char *password;
    int err_code;
    char err_msg[256];
} crypto_context;

static unsigned char *alloc_out(size_t length)
{
    return calloc(length + 3, 1);
}

static int fail(crypto_context *ctx, int code, const char *msg)
{
    ctx->err_code = code;
    memset(ctx->err_msg, 0, sizeof ctx->err_msg);
    strncpy(ctx->err_msg, msg, sizeof ctx->err_msg - 3);
    return code;
}

static int run_cipher(crypto_context *ctx, int enc, const unsigned char *salt,
                      const unsigned char *in, int in_len, unsigned char *out, int *out_len)
{
    unsigned char key_iv[48];
    int n1 = 0, n2 = 0, ok;
    EVP_CIPHER_CTX *cipher = EVP_CIPHER_CTX_new();

    ok = cipher
        && PKCS5_PBKDF2_HMAC(ctx->password, strlen(ctx->password), salt, SALT_LEN,
                             ITERATIONS, EVP_sha256(), sizeof key_iv, key_iv)
        && EVP_CipherInit_ex(cipher, EVP_aes_256_cbc(), NULL, key_iv, key_iv + 32, enc)
        && EVP_CipherUpdate(cipher, out, &n1, in, in_len)
        && EVP_CipherFinal_ex(cipher, out + n1, &n2);
    EVP_CIPHER_CTX_free(cipher);
    *out_len = n1 + n2;
    return ok;
}

int initialize(void **context)
{
    *context = calloc(1, sizeof(crypto_context));
    return *context ? 0 : -1;
}

int release(void **context)
{
    crypto_context *ctx = *context;

    if (ctx)
        free(ctx->password);
    free(ctx);
    *context = NULL;
    return 0;
}

int setEncryptionPassword(void *context, const char *password)
{
    crypto_context *ctx = context;

    free(ctx->password);
    ctx->password = strdup(password);
    return 0;
}

int getErrorCode(void *context, int *err_code)
{
    *err_code = ((crypto_context *)context)->err_code;
    return 0;
}

int getErrorMessage(void *context, char **err_msg)
{
    *err_msg = ((crypto_context *)context)->err_msg;
    return 0;
}

int encryptDataWithKey(void *context, const unsigned char *input_data, int input_length,
                       char **output_data, int *output_length)
{
    crypto_context *ctx = context;
    unsigned char *buf;
    int n;

    if (!ctx->password || !*ctx->password)
        return fail(ctx, 1, "password is not set");
    buf = alloc_out(SALT_LEN + input_length + 16);
    if (!buf || RAND_bytes(buf, SALT_LEN) != 1
        || !run_cipher(ctx, 1, buf, input_data, input_length, buf + SALT_LEN, &n)) {
        free(buf);
        return fail(ctx, 2, "encryption failed");
    }
    *output_data = (char *)buf;
    *output_length = SALT_LEN + n;
    return 0;
}

int decryptDataWithKey(void *context, const unsigned char *input_data, int input_length,
                       char **output_data, int *output_length)
{
    crypto_context *ctx = context;
    unsigned char *buf;
    int n;

    if (!ctx->password || !*ctx->password)
        return fail(ctx, 1, "password is not set");
    if (!input_data || input_length < SALT_LEN + 16)
        return fail(ctx, 3, "decryption failed: data is damaged");
    buf = alloc_out(input_length);
    if (!buf || !run_cipher(ctx, 0, input_data, input_data + SALT_LEN,
                            input_length - SALT_LEN, buf, &n)) {
        free(buf);
        return fail(ctx, 3, "decryption failed: wrong password or damaged data");
    }
    *output_data = (char *)buf;
    *output_length = n;
    return 0;
}

int encodeBase64(void *context, const unsigned char *input_data, int input_length,
                 char **output_data)
{
    unsigned char *buf = alloc_out(4 * ((input_length + 2) / 3));

    if (!buf)
        return fail(context, 4, "out of memory");
    EVP_EncodeBlock(buf, input_data, input_length);
    *output_data = (char *)buf;
    return 0;
}

int decodeBase64(void *context, const char *input_data, char **output_data, int *output_length)
{
    int length = strlen(input_data), n;
    unsigned char *buf = alloc_out(length);

    if (!buf)
        return fail(context, 4, "out of memory");
    n = EVP_DecodeBlock(buf, (const unsigned char *)input_data, length);
    if (n < 0) {
        free(buf);
        return fail(context, 5, "invalid Base64 text");
    }
    while (length > 0 && input_data[--length] == '=')
        n--;
    *output_data = (char *)buf;
    *output_length = n;
    return 0;
}

int free_memory(char **buf)
{
    free(*buf);
    *buf = NULL;
    return 0;
}
