#!/usr/bin/env bash
# Starts the site with start.sh, drives ValidateBackOffice.aspx over HTTP with rows it inserts, then stops what it started.
cd "$(dirname "$0")/.." || exit 1
rm -rf src/_Web/Logs
bash start.sh >/dev/null || exit 1
trap 'kill $(cat .run/pids)' EXIT
U=http://127.0.0.1:8080/validatebackoffice.aspx
CON='Server=127.0.0.1;Port=3307;Database=WebAdmin;User ID=webadmin;Password=webadmin'
OK='<Response><Code>10000</Code><Message>AUTHENTICATION SUCCESS</Message></Response>'
NO='<Response><Code>10104</Code><Message>AUTHENTICATION FAILED</Message></Response>'
DET='<Response><Code>10000</Code><Message>AUTHENTICATION SUCCESS</Message><PAN>ABCDE1234F</PAN><EMAILID>asha@example.com</EMAILID><MOBILENO>9876543210</MOBILENO><FULLNAME>Asha Rao</FULLNAME><UCC>U1</UCC></Response>'
P=0
F=0
get() { local a=(); for p; do a+=(--data-urlencode "$p"); done; curl -s -G "$U" "${a[@]}"; }
gz() { printf %s "$1" | gzip | base64 -w0; }
aes() { openssl enc -aes-256-cbc $2 -K "$(printf %s "$1" | sha256sum | cut -c1-64)" -iv 00000000000000000000000000000000 -base64 -A; }
check() { if [ "$2" = "$3" ]; then P=$((P+1)); else F=$((F+1)); echo "FAIL $1: $2"; fi; }

mariadb -S .run/sock -uroot WebAdmin -e "
INSERT INTO tblUser VALUES ('U1','A',7,'$CON','G1','ABCDE1234F','Asha Rao',FROM_BASE64('$(gz 9876543210)'),FROM_BASE64('$(gz asha@example.com)')),
    ('U2','I',7,'$CON','G1','','',NULL,NULL);
INSERT INTO tblSession VALUES ('S1','U1','BackOffice'),('S2','U2','BackOffice');
INSERT INTO tblSSOConfiguration VALUES (1,'uid','sid',0,NULL),(2,'uid','sid',2,NULL),(3,'uid','sid',3,NULL),(5,'uid','sid',5,NULL),
    (6,'uid','sid',6,'$(printf LinkKey | aes '<STATIC_ENCRYPTION_KEY>')'),(7,'uid','sid',6,'');" || exit 1
for i in $(seq 60); do curl -sf "$U" >/dev/null && break; sleep 1; done

check "no parameters" "$(curl -s "$U")" '<Response><Code>10103</Code><Message>INVALID NO OF PARAMETERS</Message></Response>'
check "CheckSession" "$(get CheckSession=1 UserId=u1 SessionId=S1)" "$OK"
check "CheckSession Mode=1" "$(get CheckSession=1 UserId=u1 SessionId=S1 Mode=1)" "$DET"
check "CheckSession wrong session" "$(get CheckSession=1 UserId=U1 SessionId=S9)" "$NO"
check "CheckSession inactive user" "$(get CheckSession=1 UserId=U2 SessionId=S2)" "$NO"
check "CheckSession no SessionId" "$(get CheckSession=1 UserId=U1)" "$NO"
check "Link plain" "$(get Link=1 uid=U1 sid=S1)" "$OK"
check "Link Mode=1" "$(get Link=1 uid=u1 sid=S1 Mode=1)" "$DET"
check "Link Base64" "$(get Link=2 uid=VTE= sid=UzE=)" "$(printf %s "$OK" | base64 -w0)"
Q=QueryStringKey
check "Link query-string encryption" "$(get Link=3 uid=$(printf U1 | aes $Q) sid=$(printf S1 | aes $Q) | aes $Q -d)" "$OK"
check "Link next char" "$(get Link=5 uid=T0 sid=S1)" "$OK"
check "Link AES" "$(get Link=6 uid=$(printf U1 | aes LinkKey) sid=$(printf S1 | aes LinkKey) | aes LinkKey -d)" "$OK"
check "Link AES without key" "$(curl -sL "$U?Link=7" | grep -c '<h1>Application error</h1>')" 1
check "Link GroupID" "$(get Link=1 uid=U1 sid=S1 GroupID=G1)" "$OK"
check "Link wrong GroupID" "$(get Link=1 uid=U1 sid=S1 GroupID=G2)" "$NO"
check "Link other user's session" "$(get Link=1 uid=U1 sid=S2)" "$NO"
check "Link unknown user" "$(get Link=1 uid=U9 sid=S1)" "$NO"
rm -rf src/_Web/Logs
check "Link not a number" "$(get Link=x)" "$NO"
check "log" "$(grep -oE 'Page_Load (Link|System.FormatException|Response<Response><Code>10104)' src/_Web/Logs/*.log | tr '\n' ' ')" \
    "Page_Load Link Page_Load System.FormatException Page_Load Response<Response><Code>10104 "
echo "$P passed, $F failed"
[ "$F" = 0 ]
