#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono. Installs from Debian what is missing,
# starts the stand-in services on 127.0.0.1 and stops them at the end.
set -uo pipefail
cd "$(dirname "$0")"

missing=""
for need in mono:mono-complete xdg-open:xdg-utils curl:curl sshd:openssh-server vsftpd:vsftpd smbd:samba; do
  PATH=$PATH:/usr/sbin command -v "${need%%:*}" >/dev/null || missing="$missing ${need#*:}"
done
if [ -n "$missing" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null || exit 1
fi

[ -x node_modules/.bin/s3rver ] || npm ci --silent --no-audit --no-fund || exit 1
dotnet build Backend.slnx -nologo -v q || exit 1

pids=()
hosts=$(mktemp -d)
trap 'kill "${pids[@]}" 2>/dev/null; wait; rm -rf "$hosts"; find /home/backup-test -mindepth 1 -maxdepth 1 ! -name ".*" -exec rm -rf {} +' EXIT
wait_for() { until (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; do sleep 0.2; done; }

# The storage servers, on 127.0.0.1, each signing in the user backup-test with backup-secret.
chmod 755 "$hosts"
id backup-test >/dev/null 2>&1 || useradd -m backup-test
echo backup-test:backup-secret | chpasswd
# SFTP: OpenSSH on port 2222.
mkdir -p /run/sshd
ssh-keygen -q -t ed25519 -N '' -f "$hosts/host_key"
setsid /usr/sbin/sshd -D -f /dev/null -o Port=2222 -o ListenAddress=127.0.0.1 -o HostKey="$hosts/host_key" -o UsePAM=no \
  -o PasswordAuthentication=yes -o "Subsystem=sftp internal-sftp" -o PidFile="$hosts/sshd.pid" &
pids+=($!)
# FTP: vsftpd on port 2121, passive ports 40000-40100.
mkdir -p /var/run/vsftpd/empty
printf '%s\n' listen=YES listen_address=127.0.0.1 listen_port=2121 background=NO anonymous_enable=NO local_enable=YES \
  write_enable=YES local_umask=022 pasv_address=127.0.0.1 pasv_min_port=40000 pasv_max_port=40100 delay_failed_login=0 \
  seccomp_sandbox=NO secure_chroot_dir=/var/run/vsftpd/empty pam_service_name=vsftpd > "$hosts/vsftpd.conf"
setsid /usr/sbin/vsftpd "$hosts/vsftpd.conf" &
pids+=($!)
# CIFS: Samba on port 445, with the share "backups".
mkdir -p "$hosts/samba" "$hosts/share" && chown backup-test "$hosts/share"
cat > "$hosts/smb.conf" <<CONF
[global]
  server role = standalone server
  interfaces = 127.0.0.1
  bind interfaces only = yes
  smb ports = 445
  passdb backend = tdbsam:$hosts/samba/passdb.tdb
  private dir = $hosts/samba
  lock directory = $hosts/samba
  state directory = $hosts/samba
  cache directory = $hosts/samba
  pid directory = $hosts/samba
  log file = $hosts/samba/log
  load printers = no
[backups]
  path = $hosts/share
  read only = no
  valid users = backup-test
CONF
service smbd stop >/dev/null 2>&1
printf 'backup-secret\nbackup-secret\n' | smbpasswd -c "$hosts/smb.conf" -s -a backup-test >/dev/null
setsid /usr/sbin/smbd --configfile="$hosts/smb.conf" --foreground --no-process-group &
pids+=($!)
# S3: s3rver on port 4568, with the bucket "backups".
node_modules/.bin/s3rver -d "$hosts/s3" -a 127.0.0.1 -p 4568 --configure-bucket backups --silent &
pids+=($!)
# Azure blobs: Azurite's blob service on port 10000, for the storage emulator's account.
node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$hosts/azurite" --skipApiVersionCheck \
  --loose --silent --disableTelemetry >/dev/null &
pids+=($!)

# The sign-in services (Dropbox's and Google's), the Drive and Dropbox APIs, and the browser that
# follows the sign-in pages.
services=http://127.0.0.1:8790
mono stubs/CloudServices/bin/Debug/net48/CloudServices.exe --port 8790 --data "$hosts/services" --expires 2 \
  --client backend-test:backend-secret >/dev/null &
pids+=($!)
export DROPBOX_AUTH_URL=$services/oauth2/authorize DROPBOX_TOKEN_URL=$services/oauth2/token
export GOOGLE_AUTH_URL=$services/oauth2/authorize GOOGLE_TOKEN_URL=$services/oauth2/token GOOGLE_API_URL=$services
export DROPBOX_API_URL=$services DROPBOX_CONTENT_URL=$services
export BROWSER=$PWD/stubs/browser/browser
for port in 8790 2222 2121 445 4568 10000; do wait_for $port; done

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
log=$(mktemp)
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/TELLERA.Tests.dll | tee "$log"
status=${PIPESTATUS[0]}
awk '/Total: /{ gsub(",", ""); for (i = 1; i < NF; i++) n[$i] += $(i + 1) }
     END { printf "%d passed, %d failed\n", n["Total:"] - n["Failed:"] - n["Skipped:"], n["Failed:"] + n["Errors:"] }' "$log"
rm -f "$log"
exit "$status"
