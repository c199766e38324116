-- Schema "ebooking" of one practice database ais<dbid:N>: every table and column the server's SQL
-- (DataManagerServerRaw*, DataManagerServerRawDapper, ClickDoc, WH) and its row types (GetTableDescription,
-- DBTypes/*) use. Types follow what the code writes and reads back: ids uuid, user/patient ids text,
-- enums and times of day as text (read with Enum.Parse / TimeSpan.Parse), XML documents as text.
-- Every statement may run again on an existing database.

SET client_min_messages = warning;
CREATE SCHEMA IF NOT EXISTS ebooking;
SET search_path = ebooking, public;

-- appointments and what hangs on them
CREATE TABLE IF NOT EXISTS appointments (
    id uuid PRIMARY KEY,
    calendar_id uuid NOT NULL,
    date date NOT NULL,
    begin_time text,
    end_time text,
    label text,
    activity text,
    color text,
    note text,
    free_appointment boolean NOT NULL DEFAULT false,
    source text,
    max_patient_num integer NOT NULL DEFAULT 1,
    private_event boolean NOT NULL DEFAULT false,
    pre_appointment boolean NOT NULL DEFAULT false,
    web_synchronized boolean NOT NULL DEFAULT false,
    primary_appointment uuid,
    duration integer NOT NULL DEFAULT 0,
    canceled boolean NOT NULL DEFAULT false,
    clickdoc_notify_off boolean NOT NULL DEFAULT false,
    created timestamp NOT NULL DEFAULT now(),
    clickdoc_synchronized boolean NOT NULL DEFAULT false
);
CREATE INDEX IF NOT EXISTS appointments_calendar_date ON appointments (calendar_id, date);

CREATE TABLE IF NOT EXISTS appointed_patients (
    appointment_id uuid NOT NULL,
    patient_ais_id text NOT NULL,
    name text,
    rc text,
    forename text,
    surname text,
    PRIMARY KEY (appointment_id, patient_ais_id)
);
CREATE INDEX IF NOT EXISTS appointed_patients_patient ON appointed_patients (patient_ais_id);

CREATE TABLE IF NOT EXISTS presence (
    appointment_id uuid NOT NULL,
    patient_ais_id text NOT NULL DEFAULT '',
    presence_state_id uuid,
    note text,
    created timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (appointment_id, patient_ais_id)
);

CREATE TABLE IF NOT EXISTS participat_confirm (
    appointment_id uuid PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS esappointments (
    id text PRIMARY KEY,
    appointment_id uuid,
    vxpatientuid text,
    appointment text,
    appointmentstatus text,
    calendarid uuid
);
CREATE INDEX IF NOT EXISTS esappointments_appointment ON esappointments (appointment_id);

CREATE TABLE IF NOT EXISTS appointment_eservices (
    appointment_id uuid PRIMARY KEY,
    vxappointmentuid text,
    appointment text
);

CREATE TABLE IF NOT EXISTS appointment_clickdoc (
    appointment_id uuid PRIMARY KEY,
    appointment_clickdoc_id text,
    appointment_id_sync boolean NOT NULL DEFAULT false,
    appointment text
);

CREATE TABLE IF NOT EXISTS appointment_g2queue (
    id uuid PRIMARY KEY,
    appointment_id uuid NOT NULL
);

-- calendars, groups, categories, legacy activity types
CREATE TABLE IF NOT EXISTS calendars (
    id uuid PRIMARY KEY,
    name text,
    short_name text,
    abbrev text,
    owner_ais_id text,
    resource_type text,
    active boolean NOT NULL DEFAULT true,
    eservices_active boolean NOT NULL DEFAULT false,
    canceled boolean NOT NULL DEFAULT false,
    contact_phone text,
    sms_template_id uuid
);

CREATE TABLE IF NOT EXISTS calendarsgroups (
    id uuid PRIMARY KEY,
    name text,
    descr text,
    selcalendars text
);

CREATE TABLE IF NOT EXISTS categories (
    id integer PRIMARY KEY,
    app_bckgr_color text,
    app_frame_color text,
    app_text_color text,
    label text
);

CREATE TABLE IF NOT EXISTS activity_types (
    id uuid PRIMARY KEY,
    calendar_id uuid,
    label text,
    duration integer NOT NULL DEFAULT 0,
    color text,
    note text,
    enable_free_appointment boolean NOT NULL DEFAULT false,
    max_patient_number integer NOT NULL DEFAULT 1,
    private_event boolean NOT NULL DEFAULT false,
    canceled boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS activity_favourite (
    activity_id uuid NOT NULL,
    calendar_id uuid NOT NULL,
    isfavourite boolean NOT NULL DEFAULT false,
    PRIMARY KEY (activity_id, calendar_id)
);

-- working hours, legacy (v1)
CREATE TABLE IF NOT EXISTS working_hours (
    id uuid PRIMARY KEY,
    calendar_id uuid,
    start_date timestamp,
    day_type text,
    begin_time text,
    end_time text,
    unit_time integer NOT NULL DEFAULT 0,
    repetition text,
    type text,
    label text,
    color text,
    note text,
    canceled boolean NOT NULL DEFAULT false
);

-- working hours rules (v2)
CREATE TABLE IF NOT EXISTS wh_rules (
    id uuid PRIMARY KEY,
    calendar_id uuid,
    user_id text,
    start_date timestamp,
    rule_type text
);

CREATE TABLE IF NOT EXISTS wh_day_definitions (
    id uuid PRIMARY KEY,
    rule_id uuid,
    day_type text
);

CREATE TABLE IF NOT EXISTS wh_day_segments (
    id uuid PRIMARY KEY,
    day_def_id uuid,
    global_activity_group_id uuid,
    start_time text,
    end_time text,
    color text,
    type text
);

CREATE TABLE IF NOT EXISTS wh_activity_groups (
    id uuid PRIMARY KEY,
    user_id text,
    label text
);

CREATE TABLE IF NOT EXISTS wh_activity_groups_global_activities (
    activity_group_id uuid NOT NULL,
    global_activity_id uuid NOT NULL,
    PRIMARY KEY (activity_group_id, global_activity_id)
);

CREATE TABLE IF NOT EXISTS wh_global_activities (
    id uuid PRIMARY KEY,
    label text,
    recommended_duration integer NOT NULL DEFAULT 0,
    note text,
    state text,
    color text,
    isevent boolean NOT NULL DEFAULT false,
    colorevent text
);

CREATE TABLE IF NOT EXISTS wh_user_activities (
    id uuid PRIMARY KEY,
    global_activity_id uuid,
    user_id text,
    label text,
    duration integer NOT NULL DEFAULT 0,
    note text,
    state text
);

CREATE TABLE IF NOT EXISTS wh_es_activities (
    id uuid PRIMARY KEY,
    label text,
    is_enabled boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS wh_global_activities_es_activities (
    global_activity_id uuid PRIMARY KEY,
    es_activity_id uuid NOT NULL
);

CREATE TABLE IF NOT EXISTS wh_clickdoc_activities (
    id uuid PRIMARY KEY,
    global_activity_id uuid,
    clickdoc_id text,
    is_enabled boolean NOT NULL DEFAULT false,
    is_sync boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS wh_exceptions (
    exception_id uuid PRIMARY KEY,
    exception_type text,
    date_from timestamp,
    date_to timestamp,
    is_full_day boolean NOT NULL DEFAULT false,
    begin_time text,
    end_time text,
    note text,
    color text
);

CREATE TABLE IF NOT EXISTS wh_exceptions_sources (
    exception_id uuid NOT NULL,
    source_id uuid NOT NULL,
    source_type text,
    PRIMARY KEY (exception_id, source_id)
);

CREATE TABLE IF NOT EXISTS wh_user_info (
    user_id text PRIMARY KEY,
    es_name text
);

CREATE TABLE IF NOT EXISTS wh_users_calendars (
    user_id text NOT NULL,
    calendar_id uuid NOT NULL,
    PRIMARY KEY (user_id, calendar_id)
);

CREATE TABLE IF NOT EXISTS holidays (
    vxinstitutionid text NOT NULL,
    date timestamp NOT NULL,
    name text,
    PRIMARY KEY (vxinstitutionid, date)
);

-- configuration, permissions, avatars, notes
CREATE TABLE IF NOT EXISTS manifest (
    property text PRIMARY KEY,
    value text
);

CREATE TABLE IF NOT EXISTS config (
    dbid uuid PRIMARY KEY,
    config text
);

CREATE TABLE IF NOT EXISTS configuser (
    dbid uuid NOT NULL,
    userid text NOT NULL,
    configuser text,
    PRIMARY KEY (dbid, userid)
);
DO $$ BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_constraint WHERE conname = 'configuser_config_id_fkey') THEN
        ALTER TABLE configuser ADD CONSTRAINT configuser_config_id_fkey FOREIGN KEY (dbid) REFERENCES config (dbid);
    END IF;
END $$;

CREATE TABLE IF NOT EXISTS permissionsuser (
    dbid uuid NOT NULL,
    userid text NOT NULL,
    permissions text,
    PRIMARY KEY (dbid, userid)
);

CREATE TABLE IF NOT EXISTS user_avatar (
    dbid uuid NOT NULL,
    user_id text NOT NULL,
    type text NOT NULL,
    avatar text,
    md5hash text,
    PRIMARY KEY (dbid, user_id, type)
);

CREATE TABLE IF NOT EXISTS notes (
    date date PRIMARY KEY,
    note text,
    active boolean NOT NULL DEFAULT true
);

CREATE TABLE IF NOT EXISTS notepatient (
    dbid uuid NOT NULL,
    userid text NOT NULL,
    note text,
    PRIMARY KEY (dbid, userid)
);

CREATE TABLE IF NOT EXISTS print_templates (
    id uuid PRIMARY KEY,
    userid text,
    label text,
    print_type text,
    template text
);

CREATE TABLE IF NOT EXISTS print_templates_favourites (
    id uuid PRIMARY KEY,
    print_type text,
    template_id uuid,
    comp_name text
);

-- events, audit, to-do tasks
CREATE TABLE IF NOT EXISTS events (
    id uuid PRIMARY KEY,
    time timestamp NOT NULL DEFAULT now(),
    userid integer,
    sourceid uuid,
    sourcetype text,
    eventtypeid uuid
);
CREATE INDEX IF NOT EXISTS events_source ON events (sourceid);

CREATE TABLE IF NOT EXISTS change_log (
    doc_id uuid NOT NULL,
    doc_type text,
    action_type text,
    time_stamp timestamp NOT NULL,
    author_id text,
    comp_name text,
    change_record text,
    ais_auth_user_id text,
    PRIMARY KEY (doc_id, time_stamp)
);

CREATE TABLE IF NOT EXISTS todo_task (
    id text PRIMARY KEY,
    ais_id text,
    appointment_id uuid,
    start_date timestamp,
    end_date timestamp,
    label text,
    note text,
    pac_id text,
    patient_name text,
    patient_name_date timestamp,
    priority integer NOT NULL DEFAULT 0,
    repetition integer NOT NULL DEFAULT 0,
    user_id_author text
);

CREATE TABLE IF NOT EXISTS todo_task_calendar (
    todo_task_id text NOT NULL,
    calendar_id uuid NOT NULL,
    PRIMARY KEY (todo_task_id, calendar_id)
);

CREATE TABLE IF NOT EXISTS todo_task_resolution (
    task_id text PRIMARY KEY,
    resolution_type text,
    resolution_note text,
    resolution_date timestamp,
    resolution_appointment_id uuid,
    user_id_resolved text
);

-- ClickDoc
CREATE TABLE IF NOT EXISTS clickdoc_info (
    property text PRIMARY KEY,
    value text
);

CREATE TABLE IF NOT EXISTS clickdoc_patients (
    ais_id text PRIMARY KEY,
    clickdoc_id text,
    ais_extsystem text,
    ais_data text,
    ais_verified timestamp,
    active boolean NOT NULL DEFAULT true,
    blocked boolean NOT NULL DEFAULT false,
    is_sync boolean NOT NULL DEFAULT false
);

CREATE TABLE IF NOT EXISTS holidays_clickdoc (
    id uuid PRIMARY KEY,
    exception_id uuid,
    clickdoc_id text,
    calendar_id uuid,
    begin_date timestamp,
    begin_time text,
    end_date timestamp,
    end_time text,
    canceled boolean NOT NULL DEFAULT false,
    is_sync boolean NOT NULL DEFAULT false
);
