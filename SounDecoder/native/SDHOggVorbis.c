/*
 * The three exports of the Ogg Vorbis helper that OggVorbisDecoder imports beside vorbisfile's
 * ov_* calls. The library links libvorbisfile, so the ov_* names resolve through it too.
 */
#include <errno.h>
#include <stdlib.h>
#include <vorbis/vorbisfile.h>

OggVorbis_File *NewOggVorbisFile(void)
{
    return calloc(1, sizeof(OggVorbis_File));
}

void DeleteOggVorbisFile(OggVorbis_File *file)
{
    free(file);
}

/* vorbisfile reads errno when a read callback returns 0: nonzero is a read error, zero the end. */
void SetError(int errorOccurred)
{
    errno = errorOccurred ? EIO : 0;
}
