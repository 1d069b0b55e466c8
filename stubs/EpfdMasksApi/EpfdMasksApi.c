/* Stand-in for the native Windows mask library EpfdMasksApi.dll that 001's DbaxMask calls: keeps mask
   XML files in the masks database (an SQLite file, table masks of 001_Dbax32wrapper/schema/masks.sql).
   Answers (stEpfdStatus): EPFD_OKAY; EPFD_EC_XML where the XML file cannot be read or written or holds
   no mask; EPFD_EC_MASK_XML where the ids given to Store differ from those in the file; EPFD_EC_UNKNOWN
   where the mask record is missing, the file holds several masks, or the database fails. Paths come as
   wide strings (UTF-16, Windows' wchar_t), as the wrapper passes them. */
#include <ctype.h>
#include <sqlite3.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { EPFD_OKAY = 0, EPFD_EC_UNKNOWN = -1, EPFD_EC_MASK_XML = -2, EPFD_EC_XML = -3 };

/* Attributes of the first <name ...> start tag (text after the name), or NULL; *count gets how many. */
static const char *find_tag(const char *xml, const char *name, int *count)
{
    const char *first = NULL;
    size_t n = strlen(name);
    for (const char *p = strchr(xml, '<'); p; p = strchr(p + 1, '<'))
        if (strncmp(p + 1, name, n) == 0 && p[1 + n] && strchr(" \t\r\n/>", p[1 + n]))
        {
            if (!first)
                first = p + 1 + n;
            (*count)++;
        }
    return first;
}

/* Attributes of the document's root start tag (text after its name), or NULL. */
static const char *root_tag(const char *xml)
{
    const char *p = strchr(xml, '<');
    while (p && (p[1] == '?' || p[1] == '!'))
        p = strchr(p + 1, '<');
    if (!p)
        return NULL;
    for (p++; *p && !strchr(" \t\r\n/>", *p); p++)
        ;
    return p;
}

/* Copies the value of attribute name of the start tag into out (entities of XML decoded); 0 if absent. */
static int get_attr(const char *p, const char *name, char *out, size_t size)
{
    static const char *ents[][2] = { { "&amp;", "&" }, { "&lt;", "<" }, { "&gt;", ">" }, { "&quot;", "\"" }, { "&apos;", "'" } };
    while (1)
    {
        while (isspace((unsigned char)*p))
            p++;
        const char *a = p;
        while (*p && *p != '=' && *p != '>' && *p != '/' && !isspace((unsigned char)*p))
            p++;
        size_t alen = p - a;
        while (isspace((unsigned char)*p))
            p++;
        if (alen == 0 || *p++ != '=')
            return 0;
        while (isspace((unsigned char)*p))
            p++;
        char quote = *p++;
        const char *end = (quote == '"' || quote == '\'') ? strchr(p, quote) : NULL;
        if (!end)
            return 0;
        if (alen == strlen(name) && strncmp(a, name, alen) == 0)
        {
            size_t o = 0;
            while (p < end && o + 1 < size)
            {
                size_t i = 0;
                while (i < 5 && strncmp(p, ents[i][0], strlen(ents[i][0])) != 0)
                    i++;
                out[o++] = i < 5 ? ents[i][1][0] : *p;
                p += i < 5 ? strlen(ents[i][0]) : 1;
            }
            out[o] = '\0';
            return 1;
        }
        p = end + 1;
    }
}

static int same_id(const char *text, unsigned int id)
{
    char *end;
    unsigned long v = strtoul(text, &end, 10);
    return *text && *end == '\0' && v == id;
}

/* The UTF-8 copy of a wide (UTF-16) path, to be freed; NULL for NULL. */
static char *utf8_path(const uint16_t *path)
{
    size_t n = 0;
    while (path && path[n])
        n++;
    char *out = path ? malloc(3 * n + 1) : NULL, *o = out;
    for (size_t i = 0; out && i < n; i++)
    {
        uint32_t c = path[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && path[i + 1] >= 0xDC00 && path[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (path[++i] - 0xDC00);
        if (c < 0x80)
            *o++ = (char)c;
        else
        {
            int extra = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
            *o++ = (char)((extra == 1 ? 0xC0 : extra == 2 ? 0xE0 : 0xF0) | (c >> (6 * extra)));
            while (extra--)
                *o++ = (char)(0x80 | ((c >> (6 * extra)) & 0x3F));
        }
    }
    if (out)
        *o = '\0';
    return out;
}

static FILE *open_file(const uint16_t *path, const char *mode)
{
    char *p = utf8_path(path);
    FILE *f = p ? fopen(p, mode) : NULL;
    free(p);
    return f;
}

static sqlite3 *open_db(const uint16_t *path)
{
    sqlite3 *db = NULL;
    char *p = utf8_path(path);
    int rc = p ? sqlite3_open_v2(p, &db, SQLITE_OPEN_READWRITE, NULL) : SQLITE_CANTOPEN;
    free(p);
    if (rc == SQLITE_OK)
        return db;
    sqlite3_close(db);
    return NULL;
}

/* Runs sql with the two ids bound to ?1, ?2; answers the prepared statement after its first step. */
static int run(sqlite3 *db, const char *sql, unsigned int ntc_id, unsigned int mask_id, sqlite3_stmt **st)
{
    if (sqlite3_prepare_v2(db, sql, -1, st, NULL) != SQLITE_OK)
        return SQLITE_ERROR;
    sqlite3_bind_int64(*st, 1, ntc_id);
    sqlite3_bind_int64(*st, 2, mask_id);
    return sqlite3_step(*st);
}

int EPFD_Masks_Store(unsigned int inNoticeID, unsigned int inMaskID, const uint16_t *inMasksDBPath, const uint16_t *inMasksXMLFilePath)
{
    static const char *kinds[][2] = { { "pfd_mask", "P" }, { "eirp_mask_ss", "S" }, { "eirp_mask_es", "E" } };
    static const char *types[][2] = { { "alpha_deltaLongitude", "A" }, { "X_deltaLongitude", "X" },
                                      { "azimuth_elevation", "Z" }, { "off-axis", "O" } };
    FILE *f = open_file(inMasksXMLFilePath, "rb");
    if (!f)
        return EPFD_EC_XML;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *xml = len >= 0 ? malloc(len + 1) : NULL;
    size_t got = xml ? fread(xml, 1, len, f) : 0;
    fclose(f);
    if (!xml)
        return EPFD_EC_XML;
    xml[got] = '\0';

    int masks = 0, kind = -1;
    const char *sys = root_tag(xml), *mask = NULL;
    for (int k = 0; k < 3; k++)
    {
        const char *t = find_tag(xml, kinds[k][0], &masks);
        if (t && !mask)
        {
            mask = t;
            kind = k;
        }
    }
    char ntc[32], id[32], sat_name[256], type[64];
    const char *f_mask_type = kind == 0 ? NULL : "O";
    int status = EPFD_OKAY;
    if (!sys || !mask)
        status = EPFD_EC_XML;
    else if (masks > 1)
        status = EPFD_EC_UNKNOWN;
    else if (!get_attr(sys, "ntc_id", ntc, sizeof ntc) || !same_id(ntc, inNoticeID)
             || !get_attr(mask, "mask_id", id, sizeof id) || !same_id(id, inMaskID))
        status = EPFD_EC_MASK_XML;
    if (status != EPFD_OKAY)
    {
        free(xml);
        return status;
    }
    if (!get_attr(sys, "sat_name", sat_name, sizeof sat_name))
        sat_name[0] = '\0';
    if (kind == 0 && get_attr(mask, "type", type, sizeof type))
        for (int i = 0; i < 4; i++)
            if (strcmp(type, types[i][0]) == 0)
                f_mask_type = types[i][1];

    sqlite3 *db = open_db(inMasksDBPath);
    sqlite3_stmt *st = NULL;
    status = EPFD_EC_UNKNOWN;
    if (db && sqlite3_prepare_v2(db, "INSERT OR REPLACE INTO masks (ntc_id, mask_id, sat_name, f_mask, f_mask_type, xml) "
                                     "VALUES (?1, ?2, ?3, ?4, ?5, ?6)", -1, &st, NULL) == SQLITE_OK)
    {
        sqlite3_bind_int64(st, 1, inNoticeID);
        sqlite3_bind_int64(st, 2, inMaskID);
        sqlite3_bind_text(st, 3, sat_name, -1, SQLITE_TRANSIENT);
        sqlite3_bind_text(st, 4, kinds[kind][1], -1, SQLITE_STATIC);
        if (f_mask_type)
            sqlite3_bind_text(st, 5, f_mask_type, -1, SQLITE_STATIC);
        sqlite3_bind_text(st, 6, xml, (int)got, SQLITE_STATIC);
        if (sqlite3_step(st) == SQLITE_DONE)
            status = EPFD_OKAY;
    }
    sqlite3_finalize(st);
    sqlite3_close(db);
    free(xml);
    return status;
}

int EPFD_Masks_Extract(unsigned int inNoticeID, unsigned int inMaskID, const uint16_t *inMasksDBPath, const uint16_t *inMasksXMLFilePath)
{
    sqlite3 *db = open_db(inMasksDBPath);
    sqlite3_stmt *st = NULL;
    int status = EPFD_EC_UNKNOWN;
    if (db && run(db, "SELECT xml FROM masks WHERE ntc_id = ?1 AND mask_id = ?2", inNoticeID, inMaskID, &st) == SQLITE_ROW)
    {
        FILE *f = open_file(inMasksXMLFilePath, "wb");
        int len = sqlite3_column_bytes(st, 0);
        status = f && fwrite(sqlite3_column_blob(st, 0), 1, len, f) == (size_t)len ? EPFD_OKAY : EPFD_EC_XML;
        if (f && fclose(f) != 0)
            status = EPFD_EC_XML;
    }
    sqlite3_finalize(st);
    sqlite3_close(db);
    return status;
}

int EPFD_Masks_DeleteRecord(unsigned int inNoticeID, unsigned int inMaskID, const uint16_t *inMasksDBPath)
{
    sqlite3 *db = open_db(inMasksDBPath);
    sqlite3_stmt *st = NULL;
    int status = EPFD_EC_UNKNOWN;
    if (db && run(db, "DELETE FROM masks WHERE ntc_id = ?1 AND mask_id = ?2", inNoticeID, inMaskID, &st) == SQLITE_DONE
        && sqlite3_changes(db) > 0)
        status = EPFD_OKAY;
    sqlite3_finalize(st);
    sqlite3_close(db);
    return status;
}
