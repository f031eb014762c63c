/* Stand-in for the host's native FeaturesBridge.DLL: the sample-company-file flag and app tracking. */
#include <stdio.h>

static int sample_company_file;

/* Answers whether the open company file is a sample one; false until the host sets it. */
int IsSampleCoFile(void)
{
    return sample_company_file;
}

/* The host's setter for the flag that IsSampleCoFile answers. */
void SetSampleCoFile(int isSample)
{
    sample_company_file = isSample;
}

/* Tracks a click on an IPP entry: prints its event line. */
void TrackHomeBaseIPPApps(const char *eventData)
{
    printf("%s\n", eventData);
    fflush(stdout);
}
