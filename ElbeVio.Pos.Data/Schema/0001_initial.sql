-- Esquema inicial de la base local del TPV. Cada migración corre en su propia transacción
-- (PosDatabase), así que aquí no hay BEGIN/COMMIT. Las fechas son texto ISO (PosTime.ToIso);
-- next_attempt_at y parked_at_utc son UTC ordenable (DbTime.SortableUtc).

-- Identidad del equipo emparejado: una sola fila.
CREATE TABLE device (
    id                     INTEGER PRIMARY KEY CHECK (id = 1),
    device_id              TEXT NOT NULL,
    token_protected        BLOB NOT NULL,
    terminal_id            TEXT NOT NULL,
    terminal_name          TEXT NOT NULL,
    terminal_kind          TEXT NOT NULL,
    series_code            TEXT NOT NULL,
    installation_number    TEXT NOT NULL,
    series_simplified      TEXT NOT NULL,
    series_complete        TEXT NOT NULL,
    series_rectifying      TEXT NOT NULL,
    restaurant_id          TEXT NOT NULL,
    restaurant_slug        TEXT NOT NULL,
    restaurant_name        TEXT NOT NULL,
    legal_name             TEXT,
    cif                    TEXT,
    paired_at              TEXT NOT NULL,
    server_time_at_pairing TEXT,
    revoked_at             TEXT
);

-- Catálogo tal cual lo devolvió la API, con su ETag: una sola fila.
CREATE TABLE catalog (
    id           INTEGER PRIMARY KEY CHECK (id = 1),
    etag         TEXT NOT NULL,
    json         TEXT NOT NULL,
    generated_at TEXT,
    fetched_at   TEXT NOT NULL
);

-- Ventas y abonos emitidos en este equipo, con su estado en la cola de envío.
CREATE TABLE sales (
    sale_id             TEXT PRIMARY KEY,
    kind                TEXT NOT NULL CHECK (kind IN ('SALE', 'REFUND')),
    original_sale_id    TEXT,
    invoice_number      TEXT NOT NULL UNIQUE,
    invoice_series      TEXT NOT NULL,
    fiscal_year         INTEGER NOT NULL,
    invoice_sequence    INTEGER NOT NULL,
    invoice_type        TEXT NOT NULL,
    installation_number TEXT NOT NULL,
    chain_sequence      INTEGER NOT NULL,
    hash                TEXT NOT NULL,
    previous_hash       TEXT,
    cash_session_id     TEXT NOT NULL,
    tpv_user_id         TEXT,
    issued_at           TEXT NOT NULL,
    total_cents         INTEGER NOT NULL,
    server_order_id     TEXT,
    payload_json        TEXT NOT NULL,
    created_at          TEXT NOT NULL,
    sync_status         TEXT NOT NULL DEFAULT 'PENDING',
    attempts            INTEGER NOT NULL DEFAULT 0,
    next_attempt_at     TEXT,
    last_attempt_at     TEXT,
    last_error_code     TEXT,
    last_error_message  TEXT,
    result_json         TEXT,
    warnings_json       TEXT,
    order_id            TEXT,
    order_number        INTEGER,
    synced_at           TEXT,
    print_count         INTEGER NOT NULL DEFAULT 0,
    last_printed_at     TEXT
);
CREATE INDEX ix_sales_cash_session ON sales (cash_session_id, chain_sequence);
CREATE INDEX ix_sales_sync ON sales (sync_status, chain_sequence);
CREATE INDEX ix_sales_original ON sales (original_sale_id);
CREATE INDEX ix_sales_issued_at ON sales (issued_at);

-- Último correlativo por serie y año fiscal.
CREATE TABLE invoice_counters (
    series        TEXT NOT NULL,
    fiscal_year   INTEGER NOT NULL,
    last_sequence INTEGER NOT NULL,
    updated_at    TEXT NOT NULL,
    PRIMARY KEY (series, fiscal_year)
);

-- Cabeza de la cadena VeriFactu por instalación.
CREATE TABLE verifactu_chain (
    installation_number TEXT PRIMARY KEY,
    last_chain_sequence INTEGER NOT NULL,
    last_hash           TEXT,
    last_generated_at   TEXT,
    updated_at          TEXT NOT NULL
);

-- Bloqueos de emisión (p. ej. el servidor va por delante): una fila bloquea la instalación.
CREATE TABLE numbering_blocks (
    installation_number TEXT PRIMARY KEY,
    invoice_number      TEXT NOT NULL,
    code                TEXT NOT NULL,
    detail              TEXT,
    detected_at         TEXT NOT NULL
);

-- Ticket sustituido por factura: ticket -> abono -> factura, cada uno una sola vez.
CREATE TABLE ticket_invoices (
    ticket_sale_id  TEXT PRIMARY KEY,
    refund_sale_id  TEXT NOT NULL UNIQUE,
    invoice_sale_id TEXT NOT NULL UNIQUE,
    tpv_user_id     TEXT NOT NULL,
    created_at      TEXT NOT NULL
);

-- Sesiones de caja; como mucho una abierta.
CREATE TABLE cash_sessions (
    cash_session_id    TEXT PRIMARY KEY,
    status             TEXT NOT NULL CHECK (status IN ('OPEN', 'CLOSED')),
    opened_at          TEXT NOT NULL,
    opened_by          TEXT NOT NULL,
    opening_cents      INTEGER NOT NULL,
    closed_at          TEXT,
    closed_by          TEXT,
    counted_cents      INTEGER,
    z_report_json      TEXT,
    opening_count_json TEXT,
    closing_count_json TEXT,
    closing_notes      TEXT
);
CREATE UNIQUE INDEX ux_cash_sessions_one_open ON cash_sessions (status) WHERE status = 'OPEN';

-- Eventos de caja (apertura, movimientos, cierre) y su cola de envío, en orden local.
CREATE TABLE cash_events (
    local_seq          INTEGER PRIMARY KEY AUTOINCREMENT,
    event_id           TEXT NOT NULL UNIQUE,
    cash_session_id    TEXT NOT NULL,
    type               TEXT NOT NULL CHECK (type IN ('OPEN', 'MOVEMENT', 'CLOSE')),
    at                 TEXT NOT NULL,
    tpv_user_id        TEXT NOT NULL,
    direction          TEXT CHECK (direction IN ('IN', 'OUT')),
    amount_cents       INTEGER,
    payload_json       TEXT NOT NULL,
    created_at         TEXT NOT NULL,
    sync_status        TEXT NOT NULL DEFAULT 'PENDING',
    attempts           INTEGER NOT NULL DEFAULT 0,
    next_attempt_at    TEXT,
    last_attempt_at    TEXT,
    last_error_code    TEXT,
    last_error_message TEXT,
    result_json        TEXT,
    warnings_json      TEXT,
    server_session_id  TEXT,
    synced_at          TEXT
);
CREATE INDEX ix_cash_events_session ON cash_events (cash_session_id, type);
CREATE INDEX ix_cash_events_sync ON cash_events (sync_status, local_seq);

-- Claves de idempotencia de los movimientos de caja.
CREATE TABLE cash_movement_keys (
    movement_key TEXT PRIMARY KEY,
    event_id     TEXT NOT NULL,
    created_at   TEXT NOT NULL
);

-- Registro de eventos para el operador.
CREATE TABLE event_log (
    id        INTEGER PRIMARY KEY AUTOINCREMENT,
    at        TEXT NOT NULL,
    level     TEXT NOT NULL,
    kind      TEXT NOT NULL,
    message   TEXT NOT NULL,
    data_json TEXT
);

-- Copia del ticket en curso: una sola fila.
CREATE TABLE cart_backup (
    id               INTEGER PRIMARY KEY CHECK (id = 1),
    tpv_user_id      TEXT NOT NULL,
    item_count       INTEGER NOT NULL,
    total_cents      INTEGER NOT NULL,
    payload_json     TEXT NOT NULL,
    table_id         TEXT,
    table_name       TEXT,
    charging_sale_id TEXT,
    updated_at       TEXT NOT NULL
);

-- Tickets aparcados.
CREATE TABLE parked_tickets (
    parked_id       TEXT PRIMARY KEY,
    status          TEXT NOT NULL CHECK (status IN ('ACTIVE', 'RECOVERED', 'DISCARDED', 'EXPIRED')),
    label           TEXT,
    tpv_user_id     TEXT NOT NULL,
    cash_session_id TEXT,
    parked_at       TEXT NOT NULL,
    parked_at_utc   TEXT NOT NULL,
    item_count      INTEGER NOT NULL,
    total_cents     INTEGER NOT NULL,
    payload_json    TEXT NOT NULL,
    table_id        TEXT,
    table_name      TEXT,
    ended_at        TEXT,
    ended_by        TEXT
);
CREATE INDEX ix_parked_tickets_status ON parked_tickets (status, parked_at_utc);

-- Última lista de pedidos abiertos del servidor: una sola fila.
CREATE TABLE open_orders_cache (
    id          INTEGER PRIMARY KEY CHECK (id = 1),
    json        TEXT NOT NULL,
    fetched_at  TEXT NOT NULL,
    server_time TEXT NOT NULL
);

-- Existencias bajadas del servidor, una fila por tipo (StockCacheKinds).
CREATE TABLE stock_cache (
    kind        TEXT PRIMARY KEY,
    etag        TEXT,
    json        TEXT NOT NULL,
    fetched_at  TEXT NOT NULL,
    server_time TEXT NOT NULL
);
