/* Stand-in for mkisofs.exe (cdrtools for Windows), which these machines lack. It runs Debian's
 * genisoimage, mkisofs's successor, with the same arguments as its child: genisoimage takes the
 * same options and, like mkisofs, reports on standard error ("NN.NN% done" while it builds the
 * image, "N extents written" at its end). Being a program file of its own, it runs as a process
 * named mkisofs, the name the burner kills on a cancel; the child is made to die with it, so a
 * kill stops the image. build.sh compiles it with gcc into stubs/burn/bin/mkisofs.exe. */
#include <signal.h>
#include <stdio.h>
#include <sys/prctl.h>
#include <sys/wait.h>
#include <unistd.h>

int main(int argc, char *argv[])
{
	pid_t parent = getpid();
	pid_t child = fork();
	int status;

	if (child < 0) {
		perror("mkisofs: fork");
		return 1;
	}
	if (child == 0) {
		prctl(PR_SET_PDEATHSIG, SIGKILL);
		if (getppid() != parent) /* killed before the line above */
			_exit(1);
		argv[0] = "genisoimage";
		execvp(argv[0], argv);
		perror("mkisofs: genisoimage");
		_exit(127);
	}
	if (waitpid(child, &status, 0) < 0)
		return 1;
	return WIFEXITED(status) ? WEXITSTATUS(status) : 128 + WTERMSIG(status);
}
