/*
 * Stand-in for Windows' advapi32.dll where there is none: only LogonUser, as
 * Quavilor.User.UserAccount declares it, and kernel32's CloseHandle for its token.
 * Instead of a Windows logon it looks the user name and password up in the file
 * named by the environment variable ADVAPI32_ACCOUNTS, one "name:password" line per
 * account. It returns TRUE on a match, with an open file descriptor as the token,
 * FALSE otherwise (also when the variable is unset or the file is missing).
 * CloseHandle closes that descriptor.
 */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

int LogonUser(const char *username, const char *domain, const char *password,
              int logonType, int logonProvider, intptr_t *token)
{
    const char *path = getenv("ADVAPI32_ACCOUNTS");
    char line[1024];
    int found = 0;
    FILE *accounts;

    if (username == NULL || password == NULL || path == NULL || (accounts = fopen(path, "r")) == NULL)
        return 0;

    size_t nameLength = strlen(username);
    while (!found && fgets(line, sizeof line, accounts) != NULL)
    {
        line[strcspn(line, "\r\n")] = '\0';
        found = strncmp(line, username, nameLength) == 0 && line[nameLength] == ':'
                && strcmp(line + nameLength + 1, password) == 0;
    }
    fclose(accounts);

    if (found)
        *token = open("/dev/null", O_RDONLY);
    return found;
}

int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}
