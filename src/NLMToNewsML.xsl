<?xml version="1.0" encoding="UTF-8"?>
<!-- Turns an NLM article into a NewsML item: article id, headline, body, and the journal id as the source Party. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="UTF-8" indent="yes" />

  <xsl:template match="/article">
    <xsl:variable name="meta" select="front/article-meta" />
    <NewsML>
      <NewsItem>
        <Identification>
          <NewsIdentifier>
            <NewsItemId><xsl:value-of select="$meta/article-id[@pub-id-type='pii']" /></NewsItemId>
          </NewsIdentifier>
        </Identification>
        <NewsComponent>
          <NewsLines>
            <HeadLine><xsl:value-of select="$meta/title-group/article-title" /></HeadLine>
          </NewsLines>
          <AdministrativeMetadata>
            <Source>
              <Party FormalName="{front/journal-meta/journal-id}" />
            </Source>
          </AdministrativeMetadata>
          <ContentItem>
            <DataContent><xsl:copy-of select="body/node()" /></DataContent>
          </ContentItem>
        </NewsComponent>
      </NewsItem>
    </NewsML>
  </xsl:template>
</xsl:stylesheet>
