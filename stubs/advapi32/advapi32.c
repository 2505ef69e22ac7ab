/*
 * Stand-in for Windows' advapi32.dll where there is none: only LogonUser, as
 * Quavilor.User.UserAccount declares it. Instead of a Windows logon it looks the
 * user name and password up in the file named by the environment variable
 * ADVAPI32_ACCOUNTS, one "name:password" line per account. It returns TRUE with a
 * non-zero token on a match, FALSE otherwise (also when the variable is unset or
 * the file is missing).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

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
        *token = 1;
    return found;
}
