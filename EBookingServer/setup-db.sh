#!/bin/sh
# Sets up PostgreSQL for the EBooking server (run as root or as the postgres user; safe to run again):
# the cluster on port 12379 (Debian postgresql, created if missing), the role ebooking/ebooking, one practice
# database ais<dbid:N> whose database comment is its manifest, and the schema from
# EBookingServer/Sql/ebooking-schema.sql.
#   PGVER (15), PGCLUSTER (ebooking), PGPORT (12379), DBID, AISTYPE (PCDOKTOR), AISURL (cache://127.0.0.1/DOKTOR),
#   EVROVIO_ROOT (/var/lib/evrovio: deploy.xml), FRESH (non-empty: drop the practice database first, as CI does)
set -e

PGVER=${PGVER:-15}
PGCLUSTER=${PGCLUSTER:-ebooking}
PGPORT=${PGPORT:-12379}
DBID=${DBID:-6d1f3a2b9c8e4f70a5b4c3d2e1f00a01}
AISTYPE=${AISTYPE:-PCDOKTOR}
AISURL=${AISURL:-cache://127.0.0.1/DOKTOR}
EVROVIO_ROOT=${EVROVIO_ROOT:-/var/lib/evrovio}
HERE=$(cd "$(dirname "$0")" && pwd)
SCHEMA=$HERE/EBookingServer/Sql/ebooking-schema.sql

DBNAME=ais$(echo "$DBID" | tr -d '{}-' | tr 'A-F' 'a-f')

as_pg() {
    if [ "$(id -un)" = postgres ]; then "$@"; else runuser -u postgres -- "$@"; fi
}
psql_pg() {
    as_pg psql -X -q -v ON_ERROR_STOP=1 -p "$PGPORT" "$@"
}

# the cluster: an existing one on this port, else a new one
if ! pg_lsclusters -h | awk '{print $3}' | grep -qx "$PGPORT"; then
    pg_createcluster "$PGVER" "$PGCLUSTER" -p "$PGPORT" -- --auth-local=peer --auth-host=scram-sha-256
fi
set -- $(pg_lsclusters -h | awk -v p="$PGPORT" '$3 == p {print $1, $2, $4}')
if [ "$3" != online ]; then
    pg_ctlcluster "$1" "$2" start
fi

# the role (its name and password are the AppSettings EbookingDbUser and EbookingDbPassword of valvivex.ebooking-1/App.config)
psql_pg -d postgres <<SQL
DO \$\$ BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'ebooking') THEN
        CREATE ROLE ebooking LOGIN PASSWORD 'ebooking';
    END IF;
END \$\$;
SQL

# the practice database and its manifest
if [ -n "${FRESH:-}" ]; then
    echo 'DROP DATABASE IF EXISTS :"dbname" WITH (FORCE)' | psql_pg -d postgres -v dbname="$DBNAME"
fi
if [ -z "$(echo "SELECT 1 FROM pg_database WHERE datname = :'dbname'" | psql_pg -d postgres -tA -v dbname="$DBNAME")" ]; then
    echo "CREATE DATABASE :\"dbname\" OWNER ebooking ENCODING 'UTF8' TEMPLATE template0" | psql_pg -d postgres -v dbname="$DBNAME"
fi
MANIFEST="<aisDb><aisType>$AISTYPE</aisType><aisUrl>$AISURL</aisUrl><schemas><schema name=\"ebooking\"/></schemas></aisDb>"
psql_pg -d postgres -v manifest="$MANIFEST" -v dbname="$DBNAME" <<SQL
COMMENT ON DATABASE :"dbname" IS :'manifest';
ALTER DATABASE :"dbname" SET search_path = ebooking, public;
SQL

# the schema, created by ebooking (owner of the database)
as_pg sh -c "PGPASSWORD=ebooking psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p $PGPORT -U ebooking -d $DBNAME" < "$SCHEMA"

# the EvroVio root (AppSetting EvroVioRoot): its deploy.xml lists the eCommunication (SMS) service, whose message statuses the
# server asks for only from version 1.4.172.0 on (stubs/ecommunication stands in for it)
mkdir -p "$EVROVIO_ROOT"
EC='{3850A53F-8A0E-45E1-9F11-D801237D3694}'
echo "<deploy><product productCode=\"$EC\"><s pc=\"$EC\" pv=\"1.4.172.0\"/></product></deploy>" > "$EVROVIO_ROOT/deploy.xml"

echo "database $DBNAME (dbid $DBID, $AISTYPE $AISURL) ready on port $PGPORT"
